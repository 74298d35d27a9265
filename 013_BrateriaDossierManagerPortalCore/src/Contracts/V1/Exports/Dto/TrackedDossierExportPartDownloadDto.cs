namespace Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;

/// <summary>
/// One part of a multi-part export and the portal link that downloads it.
/// </summary>
public sealed record TrackedDossierExportPartDownloadDto
{
    public string PartId { get; init; } = string.Empty;

    public string FileName { get; init; } = string.Empty;

    public string Url { get; init; } = string.Empty;
}
