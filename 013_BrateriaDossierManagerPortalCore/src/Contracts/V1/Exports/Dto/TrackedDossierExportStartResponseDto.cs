using Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;

namespace Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;

/// <summary>
/// The API's answer to a tracked export request.
/// </summary>
public sealed record TrackedDossierExportStartResponseDto
{
    public Guid ExportId { get; init; }

    public TrackedDossierExportStatus Status { get; init; }
}
