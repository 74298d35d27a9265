/*
 * Read-only shapes for one dossier's throughput data: its identity, status and timestamps, an
 * optional current metric with a list of dated metric snapshots, and a list of status-history
 * rows. They are built with object initializers. Members marked required must be set there, and
 * the list properties default to empty arrays rather than null.
 */
namespace Brateria.DossierManager.Portal.ComponentLibrary.Dossiers;

public sealed class DossierThroughputSelectionItem
{
    public required int DossierId { get; init; }
    public required string DossierName { get; init; }
    public required string Status { get; init; }
    /// <summary>
    /// Timestamps are nullable and carry the UtcSuffix convention. Any of them may be absent,
    /// independently of the others.
    /// </summary>
    public DateTime? CreatedAtUtc { get; init; }
    public DateTime? StartedAtUtc { get; init; }
    public DateTime? EndedAtUtc { get; init; }
    public DateOnly? Deadline { get; init; }
    /// <summary>
    /// Null when no total is available, which is distinct from zero.
    /// </summary>
    public long? TotalThroughputSeconds { get; init; }
    public string? Comment { get; init; }
    /// <summary>
    /// A single optional metric, kept separate from the MetricSnapshots list below.
    /// </summary>
    public DossierManagementInformationMetricSelectionItem? Metric { get; init; }
    /// <summary>
    /// Defaults to an empty array, so code can enumerate it without null checks when an initializer
    /// omits it.
    /// </summary>
    public IReadOnlyList<DossierManagementInformationMetricSelectionItem> MetricSnapshots { get; init; } =
        Array.Empty<DossierManagementInformationMetricSelectionItem>();
    public IReadOnlyList<DossierThroughputStatusHistorySelectionItem> StatusRows { get; init; } =
        Array.Empty<DossierThroughputStatusHistorySelectionItem>();
}

/// <summary>
/// Per-date counters. Every count defaults to 0 when not set.
/// </summary>
public sealed class DossierManagementInformationMetricSelectionItem
{
    public DateOnly MetricDate { get; init; }
    public int TotalInNew { get; init; }
    public int TotalValidationReady { get; init; }
    public int TotalSaved { get; init; }
    public int TotalError { get; init; }
    public int TotalFailure { get; init; }
    public int TotalAnonymized { get; init; }
    public int TotalProcessingCombined { get; init; }
    public int TotalAnonymizedCombined { get; init; }
    public int Total { get; init; }
    public int TotalStartPages { get; init; }
    public int TotalRemovedPages { get; init; }
    public int TotalRemainingPages { get; init; }
    public int TotalOriginalDocuments { get; init; }
    public int TotalRemainingDocuments { get; init; }
    public int TotalDeduplicatedDocuments { get; init; }
    public int TotalRemovedDocuments { get; init; }
    public int TotalPermanentlyDeletedDocuments { get; init; }
    public int TotalInvolvedUsers { get; init; }
}

public sealed class DossierThroughputStatusHistorySelectionItem
{
    public required Guid StatusHistoryId { get; init; }
    public required string Status { get; init; }
    public required DateTime Start { get; init; }
    /// <summary>
    /// Null End and DurationSeconds mean no end or duration value was supplied for this row.
    /// </summary>
    public DateTime? End { get; init; }
    public long? DurationSeconds { get; init; }
    public string? Comment { get; init; }
}
