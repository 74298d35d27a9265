/*
 * Marks the export named in a start notification as in progress and records its start time. An
 * unknown id is ignored.
 */
#region

using MediatR;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

#endregion

namespace Brateria.Dossiers.V1.DossierExport.NotificationHandlers;

internal sealed class DossierExportStartedNotificationHandler : INotificationHandler<DossierExportStartedNotification>
{
    private readonly IDossierExportRepository _dossierExportRepository;

    public DossierExportStartedNotificationHandler(IDossierExportRepository dossierExportRepository)
    {
        _dossierExportRepository = dossierExportRepository;
    }

    public async Task Handle(DossierExportStartedNotification notification, CancellationToken cancellationToken)
    {
        var dossierExport = await _dossierExportRepository.GetByIdAsync(notification.ExportId);
        if (dossierExport == null)
        {
            return;
        }
        
        dossierExport.Status = Domain.Enums.DossierExportStatus.InProgress;
        dossierExport.StartedAt = notification.StartedAt;
        // Clearing the failure time and message means a restarted export no longer reports an
        // earlier error. Completion fields are not touched here.
        dossierExport.FailedAt = null;
        dossierExport.ErrorMessage = null;

        await _dossierExportRepository.UpdateAsync();
    }
}
