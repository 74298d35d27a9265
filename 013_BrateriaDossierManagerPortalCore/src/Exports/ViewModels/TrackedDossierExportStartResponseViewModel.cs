namespace Brateria.DossierManager.Portal.Core.Exports.ViewModels;

/// <summary>
/// Antwoordmodel na het starten van een portal-export.
/// </summary>
/// <param name="ExportId">Unieke identificatie van de gestarte export.</param>
/// <param name="Status">Initiële of actuele statusweergave van de export.</param>
public sealed record TrackedDossierExportStartResponseViewModel
{
    /// <summary>
    /// This is not marked required, so if it is never set it stays Guid.Empty instead of failing.
    /// </summary>
    public Guid ExportId { get; init; }

    public TrackedDossierExportStatusViewModel Status { get; init; }
}
