/*
 * Immutable input for building a tracked dossier export status view model: a required status
 * response, an optional single download URL and optional per-part download entries.
 */
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Creators;

public sealed record PortalTrackedDossierExportStatusViewModelCreatorSource
{
    /// <summary>
    /// Marked required, so object initializers that omit it do not compile.
    /// </summary>
    public required TrackedDossierExportStatusResponseDto StatusResponseDto { get; init; }

    public string? DownloadUrl { get; init; }

    public IReadOnlyCollection<TrackedDossierExportPartDownloadViewModel>? PartDownloadUrls { get; init; }
}
