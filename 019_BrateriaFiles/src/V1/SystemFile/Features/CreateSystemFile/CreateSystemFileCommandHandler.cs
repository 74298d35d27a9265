/*
 * Handles CreateSystemFileCommand by passing the command unchanged to the system file storage
 * service, which does all validation and storage.
 */
using MediatR;
using Brateria.Files.Contracts.V1.SystemFile.Command;
using Brateria.Files.Services;

namespace Brateria.Files.V1.SystemFile.Features.CreateSystemFile;

/// <summary>
/// MediatR command handler for <see cref="CreateSystemFileCommand"/>
/// </summary>
public class CreateSystemFileCommandHandler : IRequestHandler<CreateSystemFileCommand>
{
    private readonly ISystemFileStorageService _systemFileStorageService;

    public CreateSystemFileCommandHandler(ISystemFileStorageService systemFileStorageService)
    {
        _systemFileStorageService = systemFileStorageService;
    }

    public async Task Handle(CreateSystemFileCommand request, CancellationToken cancellationToken)
    {
        // Only the command itself is forwarded; the handler returns once the service's task
        // completes.
        await _systemFileStorageService.CreateSystemFileAsync(request);
    }
}
