namespace Brateria.DossierManager.Portal.Core.Exports.ViewModels;

/// <summary>
/// Downloadtoken-payload voor een getrackte portal-export.
/// </summary>
/// <param name="ExportId">Identificatie van de export waarvoor het token geldt.</param>
/// <param name="VirtualTenantId">Virtuele tenant van de export.</param>
/// <param name="PartId">Deel-identificatie indien het token voor één deel gebruikt wordt.</param>
/// <param name="UserId">Gebruiker voor wie het token werd uitgegeven.</param>
/// <param name="ExpiresAtUtc">Vervaltijdstip van het token.</param>
public sealed record TrackedExportDownloadTokenPayloadViewModel
{
    public Guid ExportId { get; init; }

    public Guid VirtualTenantId { get; init; }

    public string? PartId { get; init; }

    public string? UserId { get; init; }

    /// <summary>
    /// DateTimeOffset comparisons use the UTC instant, so expiry checks hold even when the stored
    /// offset is not zero, whatever the name says.
    /// </summary>
    public DateTimeOffset ExpiresAtUtc { get; init; }
}
