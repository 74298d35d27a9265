/*
 * Builds download URLs for a tracked export: one URL for the whole export, or a collection of part
 * DTOs for partCount parts. Each can optionally carry a user id.
 */
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;

namespace Brateria.DossierManager.Portal.Core.Exports.Services;

public interface ITrackedExportDownloadUrlFactory
{
    string CreateDownloadUrl(Guid exportId, Guid virtualTenantId, string? userId = null);
    IReadOnlyCollection<TrackedDossierExportPartDownloadDto> CreatePartDownloadUrls(Guid exportId, Guid virtualTenantId, int partCount, string? userId = null);
}
