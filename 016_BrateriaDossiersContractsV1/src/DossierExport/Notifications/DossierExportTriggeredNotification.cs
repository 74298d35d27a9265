using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>
/// Published when a dossier export is triggered, before it is validated.
/// </summary>
public record DossierExportTriggeredNotification : INotification
{
    public Guid ExportId { get; init; }
}
