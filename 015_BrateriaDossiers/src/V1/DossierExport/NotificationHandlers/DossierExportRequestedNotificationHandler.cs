/*
 * Passes the export id from a request notification to the processing dispatcher and returns a
 * completed task at once. The publisher therefore does not wait for the export itself to be
 * processed.
 */
#region

using MediatR;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

#endregion

namespace Brateria.Dossiers.V1.DossierExport.NotificationHandlers;

public class DossierExportRequestedNotificationHandler : INotificationHandler<DossierExportRequestedNotification>
{

    private readonly IDossierExportProcessingDispatcher _processingDispatcher;

    public DossierExportRequestedNotificationHandler(IDossierExportProcessingDispatcher processingDispatcher)
    {
        _processingDispatcher = processingDispatcher;
    }

    public Task Handle(DossierExportRequestedNotification notification, CancellationToken cancellationToken)
    {
        _processingDispatcher.Dispatch(notification.ExportId);
        return Task.CompletedTask;
    }
}
