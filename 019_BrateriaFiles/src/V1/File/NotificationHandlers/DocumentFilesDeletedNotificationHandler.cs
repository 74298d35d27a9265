/*
 * Removes the Files domain's stored content and its records for the files the Dossiers domain
 * reports as deleted, then logs how many ids it handled.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Document.Notifications;
using Brateria.Files.Repository;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.NotificationHandlers;

/// <summary>
/// Deletes the corresponding data in the Files domain after files were deleted in the Dossiers domain.
/// </summary>
public sealed class DocumentFilesDeletedNotificationHandler : INotificationHandler<DocumentFilesDeletedNotification>
{
    private readonly IFileRepository _fileRepository;
    private readonly IFileStorageService _fileStorageService;
    private readonly ILogger<DocumentFilesDeletedNotificationHandler> _logger;

    public DocumentFilesDeletedNotificationHandler(IFileRepository fileRepository, ILogger<DocumentFilesDeletedNotificationHandler> logger, IFileStorageService fileStorageService)
    {
        _fileRepository = fileRepository;
        _logger = logger;
        _fileStorageService = fileStorageService;
    }

    public async Task Handle(DocumentFilesDeletedNotification notification, CancellationToken cancellationToken)
    {
        // Storage content is deleted before the records. If the storage call throws, the
        // repository call is skipped, the records remain, and the exception propagates.
        await _fileStorageService.DeleteFilesByFileIds(notification.DeletedFileIds);
        await _fileRepository.DeleteByDossiersFileIds(notification.DeletedFileIds);

        if (_logger.IsEnabled(LogLevel.Information))
        {
            // The logged count is the number of ids in the notification, not a count of files that
            // were actually found and removed.
            _logger.LogInformation("Deleted {FileCount} files from the Files domain, triggered by {Notification}.",
                notification.DeletedFileIds.Count(), nameof(DocumentFilesDeletedNotification));
        }
    }
}
