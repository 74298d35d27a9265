/*
 * Acknowledges every triggered dossier export by publishing a validated notification for the same
 * export id, stamped with the current UTC time. It inspects nothing else in the notification.
 */
using MediatR;

using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

namespace Brateria.Files.V1.File.NotificationHandlers;

/// <summary>
/// Notification handler for <see cref="DossierExportTriggeredNotification"/> notification.
/// </summary>
public class ValidateDossierExportTriggeredNotificationHandler : INotificationHandler<DossierExportTriggeredNotification>
{
    private readonly IPublisher _publisher;

    public ValidateDossierExportTriggeredNotificationHandler(IPublisher publisher)
    {
        _publisher = publisher;
    }

    /// <summary>
    /// Handles the <see cref="DossierExportTriggeredNotification"/> notification.
    /// </summary>
    /// <param name="notification"><see cref="DossierExportTriggeredNotification"/>.</param>
    /// <param name="cancellationToken"><see cref="CancellationToken"/>.</param>
    public async Task Handle(DossierExportTriggeredNotification notification, CancellationToken cancellationToken)
    {
        // Publish awaits the handlers of the validated notification, so any exception they throw
        // surfaces from this handler.
        await _publisher.Publish(new DossierExportValidatedNotification
        {
            ExportId = notification.ExportId,
            ValidatedAt = DateTime.UtcNow
        }, cancellationToken);
    }
}
