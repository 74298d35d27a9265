namespace Brateria.DossierManager.Portal.Core.Exports.ViewModels;

/// <summary>
/// Statusinformatie van een portal-export incl. downloadlinks.
/// </summary>
/// <param name="ExportId">Unieke identificatie van de export.</param>
/// <param name="DossierId">Dossier waarvoor de export werd gevraagd.</param>
/// <param name="Status">Actuele verwerkingsstatus van de export.</param>
/// <param name="RequestedAt">Tijdstip waarop de export gevraagd werd.</param>
/// <param name="StartedAt">Tijdstip waarop de exportverwerking startte.</param>
/// <param name="CompletedAt">Tijdstip waarop de export voltooid werd.</param>
/// <param name="FailedAt">Tijdstip waarop de export mislukte.</param>
/// <param name="FileName">Bestandsnaam van de resulterende export.</param>
/// <param name="FileSize">Bestandsgrootte van de resulterende export.</param>
/// <param name="IsZipParts">Geeft aan of de export uit meerdere ZIP-delen bestaat.</param>
/// <param name="PartCount">Aantal beschikbare exportdelen.</param>
/// <param name="ErrorMessage">Laatste foutboodschap bij mislukking.</param>
/// <param name="ErrorMessages">Alle bekende foutboodschappen bij mislukking.</param>
/// <param name="DownloadUrl">Directe downloadlink indien beschikbaar.</param>
/// <param name="PartDownloadUrls">Downloadlinks voor afzonderlijke exportdelen.</param>
public sealed record PortalTrackedDossierExportStatusViewModel
{
    public Guid ExportId { get; init; }

    public int DossierId { get; init; }

    public TrackedDossierExportStatusViewModel Status { get; init; }

    /// <summary>
    /// Plain DateTime holds no offset, unlike the token's DateTimeOffset, so the kind of these four
    /// timestamps must be agreed before comparing them.
    /// </summary>
    public DateTime RequestedAt { get; init; }

    public DateTime? StartedAt { get; init; }

    public DateTime? CompletedAt { get; init; }

    public DateTime? FailedAt { get; init; }

    public string? FileName { get; init; }

    public long? FileSize { get; init; }

    /// <summary>
    /// Nothing here ties this flag to PartCount or PartDownloadUrls, so readers should check each
    /// of those for null themselves.
    /// </summary>
    public bool IsZipParts { get; init; }

    public int? PartCount { get; init; }

    public string? ErrorMessage { get; init; }

    /// <summary>
    /// Record equality compares this and PartDownloadUrls by reference, so two snapshots with equal
    /// lists are still unequal.
    /// </summary>
    public IReadOnlyCollection<string>? ErrorMessages { get; init; }

    public string? DownloadUrl { get; init; }

    public IReadOnlyCollection<TrackedDossierExportPartDownloadViewModel>? PartDownloadUrls { get; init; }
}
