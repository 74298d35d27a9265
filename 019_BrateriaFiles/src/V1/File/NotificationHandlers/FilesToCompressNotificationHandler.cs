/*
 * Compresses files on disk for the external ids in a notification. It loads the matching disk file
 * records without tracking, passes each one to the storage service's Compress, and logs progress.
 * Empty input, no matches, and failures inside the try end in a log entry rather than a propagated
 * exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.File.Notifications;
using Brateria.Files.Repository;
using Brateria.Files.Services;

namespace Brateria.Files.V1.File.NotificationHandlers;

/// <summary>
/// Handler for the <see cref="FilesToCompressNotification"/> notification to compress supported diskfiles and remove the uncompressed file from the disk.
/// </summary>
public class FilesToCompressNotificationHandler : INotificationHandler<FilesToCompressNotification>
{
    private readonly ILogger<FilesToCompressNotificationHandler> _logger;
    private readonly IFileRepository _fileRepository;
    private readonly IFileStorageService _fileStorageService;

    public FilesToCompressNotificationHandler(
        ILogger<FilesToCompressNotificationHandler> logger,
        IFileRepository fileRepository,
        IFileStorageService fileStorageService)
    {
        _logger = logger;
        _fileRepository = fileRepository;
        _fileStorageService = fileStorageService;
    }

    public async Task Handle(FilesToCompressNotification notification, CancellationToken cancellationToken)
    {
        // A null or empty id list is logged as a warning, and the repository is not called.
        if (notification.FileIds is null || notification.FileIds.Count == 0)
        {
            _logger.LogWarning("FilesToCompressNotification contained no file IDs.");
            return;
        }

        try
        {
            // The records are only read here and handed to the storage service, so they are loaded
            // without tracking.
            var diskFiles = await _fileRepository.GetDiskFilesByExternalIdsAsNoTracking(notification.FileIds);

            // Ids with no match are skipped silently. If none match, the whole id list is logged
            // and nothing is compressed.
            if (diskFiles is null || diskFiles.Count == 0)
            {
                if (_logger.IsEnabled(LogLevel.Warning))
                {
                    _logger.LogWarning("No files found for the provided IDs: {FileIds}", string.Join(", ", notification.FileIds));
                }

                return;
            }

            foreach (var diskFile in diskFiles)
            {
                // Each file has its own try block, so one failed compression is logged and the
                // loop moves on to the rest.
                try
                {
                    if (_logger.IsEnabled(LogLevel.Information))
                    {
                        _logger.LogInformation("Preparing to compress file: {FileId}", diskFile.FileExternalId);
                    }
                    _fileStorageService.Compress(diskFile);
                }
                catch (Exception ex)
                {
                    if (_logger.IsEnabled(LogLevel.Error))
                    {
                        _logger.LogError(ex, "Failed to compress file {FileId}", diskFile.FileExternalId);
                    }
                }
            }

            if (_logger.IsEnabled(LogLevel.Information))
            {
                // The count covers every record found, including any whose compression failed.
                _logger.LogInformation("Compression completed for {Count} files.", diskFiles.Count);
            }
        }
        catch (Exception ex)
        {
            // Errors outside the per-file loop, such as a repository failure, are logged and not
            // rethrown.
            _logger.LogError(ex, "Unexpected error occurred while handling file compression.");
        }
    }
}
