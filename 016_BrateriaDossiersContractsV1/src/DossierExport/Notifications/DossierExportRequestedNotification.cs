using MediatR;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Notifications;

/// <summary>
/// Marks the start of the dossier-export pipeline. Published by
/// <see cref="MediatR"/> from the DossierExports POST endpoint after the
/// initial transaction commits. Minimal payload — the handler reloads the
/// full request from Mongo when it needs the configuration.
/// </summary>
public record DossierExportRequestedNotification : INotification
{
    /// <summary>
    /// This id is the only link to the stored request, so the request must be saved before this
    /// notification is published.
    /// </summary>
    public Guid ExportId { get; init; }
}
