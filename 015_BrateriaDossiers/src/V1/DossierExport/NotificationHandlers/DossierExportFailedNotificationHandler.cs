/*
 * Marks the export named in a failure notification as failed and stores the failure time and error
 * text. An unknown id is ignored. Other fields, such as completion data, are left as they were.
 */
#region

using MediatR;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

#endregion

namespace Brateria.Dossiers.V1.DossierExport.NotificationHandlers;

internal sealed class DossierExportFailedNotificationHandler : INotificationHandler<DossierExportFailedNotification>
{
    private readonly IDossierExportRepository _dossierExportRepository;

    public DossierExportFailedNotificationHandler(IDossierExportRepository dossierExportRepository)
    {
        _dossierExportRepository = dossierExportRepository;
    }

    public async Task Handle(DossierExportFailedNotification notification, CancellationToken cancellationToken)
    {
        var dossierExport = await _dossierExportRepository.GetByIdAsync(notification.ExportId);
        if (dossierExport == null)
        {
            return;
        }

        dossierExport.Status = Domain.Enums.DossierExportStatus.Failed;
        dossierExport.FailedAt = notification.FailedAt;
        dossierExport.ErrorMessage = TrimErrorMessage(notification.ErrorMessage);

        await _dossierExportRepository.UpdateAsync();
    }

    /// <summary>
    /// Null, empty or whitespace messages are returned unchanged. Anything longer than 4000
    /// characters is cut to its first 4000, so a 5000-character message keeps 4000 characters.
    /// </summary>
    private static string? TrimErrorMessage(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return value;
        }

        return value.Length <= 4000 ? value : value[..4000];
    }
}
