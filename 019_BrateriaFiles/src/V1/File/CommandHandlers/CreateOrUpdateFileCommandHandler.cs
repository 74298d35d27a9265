/*
 * Handles a create-or-update file command by handing the whole command to the file storage
 * service, which does all of the work.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

internal sealed class CreateOrUpdateFileCommandHandler : IRequestHandler<CreateOrUpdateFileCommand>
{
    private readonly IFileStorageService _fileStorageService;

    public CreateOrUpdateFileCommandHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    public async Task Handle(CreateOrUpdateFileCommand request, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on to the storage call.
        await _fileStorageService.CreateOrUpdateFileAsync(request);
    }
}
