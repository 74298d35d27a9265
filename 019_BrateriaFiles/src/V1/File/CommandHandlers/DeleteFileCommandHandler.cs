/*
 * Deletes a stored file: it requires the command's File and asks the storage service to delete it
 * by its ExternalReferenceId.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.CommandHandlers;

internal sealed class DeleteFileCommandHandler : IRequestHandler<DeleteFileCommand>
{
    private readonly IFileStorageService _fileStorageService;

    public DeleteFileCommandHandler(IFileStorageService fileStorageService)
    {
        _fileStorageService = fileStorageService;
    }

    public async Task Handle(DeleteFileCommand request, CancellationToken cancellationToken)
    {
        // A missing File throws before any storage call is made.
        if (request.File == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.File));
        }

        await _fileStorageService.DeleteFileAsync(request.File.ExternalReferenceId);
    }
}
