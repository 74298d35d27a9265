/*
 * Builds the portal's export status view model by copying the downstream status response field by
 * field. The status enum is translated through an injected status creator, and the download links
 * are taken from the source. The source pairs the response with URLs built elsewhere, so this
 * creator makes no links of its own.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Creators;

[ScopedLifetime]
internal sealed class PortalTrackedDossierExportStatusViewModelCreator : ICreator<PortalTrackedDossierExportStatusViewModelCreatorSource, PortalTrackedDossierExportStatusViewModel>
{
    /// <summary>
    /// With the mapping in TrackedDossierExportStatusViewModelCreator, an unknown status throws
    /// NotSupportedException out of CreateAsync.
    /// </summary>
    private readonly ICreator<TrackedDossierExportStatus, TrackedDossierExportStatusViewModel> _statusCreator;

    public PortalTrackedDossierExportStatusViewModelCreator(
        ICreator<TrackedDossierExportStatus, TrackedDossierExportStatusViewModel> statusCreator)
    {
        _statusCreator = statusCreator;
    }

    public async ValueTask<PortalTrackedDossierExportStatusViewModel> CreateAsync(PortalTrackedDossierExportStatusViewModelCreatorSource source)
    {
        var statusResponse = source.StatusResponseDto;

        // Only Status is awaited. DownloadUrl and PartDownloadUrls come from the source rather
        // than the response, so they hold whatever the caller put there, including null.
        return new PortalTrackedDossierExportStatusViewModel
        {
            ExportId = statusResponse.ExportId,
            DossierId = statusResponse.DossierId,
            Status = await _statusCreator.CreateAsync(statusResponse.Status),
            RequestedAt = statusResponse.RequestedAt,
            StartedAt = statusResponse.StartedAt,
            CompletedAt = statusResponse.CompletedAt,
            FailedAt = statusResponse.FailedAt,
            FileName = statusResponse.FileName,
            FileSize = statusResponse.FileSize,
            IsZipParts = statusResponse.IsZipParts,
            PartCount = statusResponse.PartCount,
            ErrorMessage = statusResponse.ErrorMessage,
            ErrorMessages = statusResponse.ErrorMessages,
            DownloadUrl = source.DownloadUrl,
            PartDownloadUrls = source.PartDownloadUrls
        };
    }
}
