/*
 * Records that a dossier export has finished. The export named in the notification is marked
 * completed and receives the produced file's name, download path, size and zip-part details. An
 * unknown export id is ignored without raising an error.
 */
#region

using MediatR;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

#endregion

namespace Brateria.Dossiers.V1.DossierExport.NotificationHandlers;

internal sealed class DossierExportCompletedNotificationHandler : INotificationHandler<DossierExportCompletedNotification>
{
    private readonly IDossierExportRepository _dossierExportRepository;

    public DossierExportCompletedNotificationHandler(IDossierExportRepository dossierExportRepository)
    {
        _dossierExportRepository = dossierExportRepository;
    }

    public async Task Handle(DossierExportCompletedNotification notification, CancellationToken cancellationToken)
    {
        var dossierExport = await _dossierExportRepository.GetByIdAsync(notification.ExportId);
        if (dossierExport == null)
        {
            return;
        }

        dossierExport.Status = Domain.Enums.DossierExportStatus.Completed;
        dossierExport.CompletedAt = notification.CompletedAt;
        // The failure fields are cleared, so an export that failed earlier and then completed
        // shows no stale error.
        dossierExport.FailedAt = null;
        dossierExport.ErrorMessage = null;
        dossierExport.FileName = notification.FileName;
        dossierExport.DownloadPath = notification.DownloadPath;
        dossierExport.FileSize = notification.FileSize;
        dossierExport.IsZipParts = notification.IsZipParts;
        dossierExport.PartCount = notification.PartCount;
        
        // UpdateAsync is called with no argument after the loaded export was changed, so saving
        // depends on the repository that returned it.
        await _dossierExportRepository.UpdateAsync();
    }
}
