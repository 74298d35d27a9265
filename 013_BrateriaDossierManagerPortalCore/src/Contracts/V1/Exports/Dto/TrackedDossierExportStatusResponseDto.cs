/*
 * Read by the dossier service when it polls a tracked export. Only a Completed status leads to
 * download links: one per part when IsZipParts is set and PartCount is above zero, otherwise a
 * single link for the whole export.
 */
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;

namespace Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;

/// <summary>
/// The state of a tracked export as the API reports it.
/// </summary>
public sealed record TrackedDossierExportStatusResponseDto
{
    public Guid ExportId { get; init; }

    public int DossierId { get; init; }

    public TrackedDossierExportStatus Status { get; init; }

    public DateTime RequestedAt { get; init; }

    public DateTime? StartedAt { get; init; }

    public DateTime? CompletedAt { get; init; }

    public DateTime? FailedAt { get; init; }

    public string? FileName { get; init; }

    public long? FileSize { get; init; }

    public bool IsZipParts { get; init; }

    public int? PartCount { get; init; }

    public string? ErrorMessage { get; init; }

    public IReadOnlyCollection<string>? ErrorMessages { get; init; }
}
