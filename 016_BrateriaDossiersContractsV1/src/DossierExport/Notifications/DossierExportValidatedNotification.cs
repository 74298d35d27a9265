using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>
/// Published when a triggered dossier export has been validated.
/// </summary>
public record DossierExportValidatedNotification : INotification
{
    public Guid ExportId { get; init; }

    public DateTime ValidatedAt { get; init; }
}
