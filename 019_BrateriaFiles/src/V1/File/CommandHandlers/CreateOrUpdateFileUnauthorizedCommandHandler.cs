/*
 * Handles the unauthorized variant of create-or-update by handing the command to the storage
 * service's matching unauthorized method.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

internal sealed class CreateOrUpdateFileUnauthorizedCommandHandler : IRequestHandler<CreateOrUpdateFileUnauthorizedCommand>
{
    private readonly IFileStorageService _fileStorageService;

    public CreateOrUpdateFileUnauthorizedCommandHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    public async Task Handle(CreateOrUpdateFileUnauthorizedCommand request, CancellationToken cancellationToken)
    {
        // The cancellation token is not passed on to the storage call.
        await _fileStorageService.CreateOrUpdateFileUnauthorizedAsync(request);
    }
}
