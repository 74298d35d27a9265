namespace Brateria.DossierManager.Portal.Core.Exports.ViewModels;

/// <summary>
/// Downloadgegevens van een opgesplitst exportdeel.
/// </summary>
/// <param name="PartId">Unieke identificatie van het exportdeel.</param>
/// <param name="FileName">Bestandsnaam van het exportdeel.</param>
/// <param name="Url">Downloadlink van het exportdeel.</param>
public sealed record TrackedDossierExportPartDownloadViewModel
{
    /// <summary>
    /// All three default to empty, so a model built without setting them holds empty strings rather
    /// than null.
    /// </summary>
    public string PartId { get; init; } = string.Empty;

    public string FileName { get; init; } = string.Empty;

    public string Url { get; init; } = string.Empty;
}
