/*
 * Two immutable records hold one dossier's throughput data: its number, name, dates, removal flag
 * and metric snapshots, plus status history rows that each give a status with a start, an optional
 * end and a comment.
 */
namespace Brateria.Dossiers.Domain.Models;

using Brateria.Dossiers.Domain.Entities;

public sealed record DossierThroughputDetails
{
    public required int DossierNumber { get; init; }
    public required string DossierName { get; init; }
    /// <summary>
    /// Required yet nullable, so every initializer must assign it, even when the value is null.
    /// </summary>
    public required DateTime? CreatedAtUtc { get; init; }
    public required DateOnly? Deadline { get; init; }
    public required DateOnly? PlannedRemovalDate { get; init; }
    public required Guid? CurrentStatusKey { get; init; }
    public required bool IsRemoved { get; init; }
    public required MetricDossier? MetricSnapshot { get; init; }
    public required IReadOnlyCollection<MetricDossier> MetricSnapshots { get; init; }
    /// <summary>
    /// Required collections have no default, so every initializer must supply one.
    /// </summary>
    public required IReadOnlyCollection<DossierThroughputStatusHistoryRow> StatusRows { get; init; }
}

public sealed record DossierThroughputStatusHistoryRow
{
    public required Guid StatusHistoryId { get; init; }
    public required Guid StatusKey { get; init; }
    public required string Status { get; init; }
    public required DateTime Start { get; init; }
    public required DateTime? End { get; init; }
    public required string? Comment { get; init; }
}
