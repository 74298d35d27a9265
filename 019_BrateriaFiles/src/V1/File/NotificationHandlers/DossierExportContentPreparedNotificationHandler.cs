/*
 * Turns a prepared dossier export into a zip and reports the outcome. It sends a compress command
 * built from the notification, then publishes a completed notification with the command's file
 * name, size and part details plus a relative download path. Any exception in either step
 * publishes a failed notification for the same export and is then rethrown.
 */
using System.Globalization;

using MediatR;

using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.Files.V1.File.NotificationHandlers;

/// <summary>
/// Notification handler for <see cref="DossierExportContentPreparedNotification"/> notification.
/// </summary>
public class DossierExportContentPreparedNotificationHandler : INotificationHandler<DossierExportContentPreparedNotification>
{
    private readonly ISender _sender;
    private readonly IPublisher _publisher;

    public DossierExportContentPreparedNotificationHandler(ISender sender, IPublisher publisher)
    {
        _sender = sender;
        _publisher = publisher;
    }

    /// <summary>
    /// Handles the <see cref="DossierExportContentPreparedNotification"/> notification.
    /// </summary>
    /// <param name="notification"><see cref="DossierExportContentPreparedNotification"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    public async Task Handle(DossierExportContentPreparedNotification notification, CancellationToken cancellationToken)
    {
        try
        {
            // FolderRoot becomes the FileName of the archive to compress, and TenantExternalId is
            // passed on as VirtualTenantId.
            var command = new CompressExportCommand
            {
                Export = new CompressExportRequestDto
                {
                    DossierId = notification.DossierId,
                    FileName = notification.FolderRoot,
                    BlockZipParts = notification.BlockZipParts,
                    VirtualTenantId = notification.TenantExternalId
                }
            };
            var compressExportResponse = await _sender.Send(command, cancellationToken);

            // DownloadPath joins the tenant external id, the dossier id, "Exports" and FolderRoot
            // plus ".zip", then replaces backslashes with forward slashes. For example, dossier 42
            // and folder root "export-1" give "<tenant>/42/Exports/export-1.zip".
            await _publisher.Publish(new DossierExportCompletedNotification
            {
                ExportId = notification.ExportId,
                FileName = compressExportResponse.FileName,
                DownloadPath = Path.Combine(notification.TenantExternalId.ToString(), notification.DossierId.ToString(new CultureInfo("nl-NL")), "Exports", notification.FolderRoot + ".zip").Replace("\\", "/"),
                FileSize = compressExportResponse.FileSize,
                IsZipParts = compressExportResponse.IsZipParts,
                PartCount = compressExportResponse.PartCount,
                CompletedAt = DateTime.UtcNow
            }, cancellationToken);
        }
        catch (Exception)
        {
            // A failure while publishing the completed notification also ends up here. The failed
            // notice carries a fixed message and no exception details.
            await _publisher.Publish(new DossierExportFailedNotification
            {
                ExportId = notification.ExportId,
                ErrorMessage = "Er is een fout opgetreden tijdens het exporteren.",
                FailedAt = DateTime.UtcNow
            }, cancellationToken);
            // Rethrowing after the failure notice lets the code that published the original
            // notification still see the exception.
            throw;
        }
    }
}
