/*
 * Clears a deleted dossier's files first from storage and then from the repository, and logs the
 * dossier id once both calls finish.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Dossier.Notifications;
using Brateria.Files.Repository;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.NotificationHandlers;

/// <summary>
/// Deletes the corresponding data in the Files domain after a dossier was deleted in the Dossiers domain.
/// </summary>
public sealed class DossierDeletedNotificationHandler : INotificationHandler<DossierDeletedNotification>
{
    private readonly IFileRepository _fileRepository;
    private readonly IFileStorageService _fileStorageService;
    private readonly ILogger<DossierDeletedNotificationHandler> _logger;

    public DossierDeletedNotificationHandler(IFileRepository fileRepository, IFileStorageService fileStorageService, ILogger<DossierDeletedNotificationHandler> logger)
    {
        _fileRepository = fileRepository;
        _fileStorageService = fileStorageService;
        _logger = logger;
    }

    public async Task Handle(DossierDeletedNotification notification, CancellationToken cancellationToken)
    {
        // Storage is cleared first. If that call fails, the dossier's records stay in place,
        // nothing is logged, and the exception propagates to the publisher.
        await _fileStorageService.DeleteFilesByDossierId(notification.DossierId);
        await _fileRepository.DeleteByDossierId(notification.DossierId);

        if (_logger.IsEnabled(LogLevel.Information))
        {
            // This message is written only when Information logging is enabled.
            _logger.LogInformation("Deleted files from the Files domain for dossier {DossierId}, triggered by {Notification}.", notification.DossierId, nameof(DossierDeletedNotification));
        }
    }
}
