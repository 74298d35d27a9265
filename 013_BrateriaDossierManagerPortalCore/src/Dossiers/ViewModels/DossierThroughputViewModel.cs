namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// Represents a dossier row for the throughput view, including lifecycle
/// metadata, optional metric calculations, and status history records.
/// </summary>
public sealed record DossierThroughputViewModel
{
	/// <summary>
	/// Gets or initializes dossier ID.
	/// </summary>
	public required int DossierId { get; init; }

	/// <summary>
	/// Gets or initializes dossier name.
	/// </summary>
	public required string DossierName { get; init; }

	/// <summary>
	/// Gets or initializes status.
	/// </summary>
	public required string Status { get; init; }

	/// <summary>
	/// Gets or initializes created at UTC timestamp.
	/// </summary>
	public DateTime? CreatedAtUtc { get; init; }

	/// <summary>
	/// Gets or initializes started at UTC timestamp.
	/// </summary>
	public DateTime? StartedAtUtc { get; init; }

	/// <summary>
	/// Gets or initializes ended at UTC timestamp.
	/// </summary>
	public DateTime? EndedAtUtc { get; init; }

	/// <summary>
	/// Gets or initializes deadline.
	/// </summary>
	public DateOnly? Deadline { get; init; }

	/// <summary>
	/// Gets or initializes total throughput seconds.
	/// </summary>
	public long? TotalThroughputSeconds { get; init; }

	/// <summary>
	/// Gets or initializes comment.
	/// </summary>
	public string? Comment { get; init; }

	/// <summary>
	/// Gets or initializes metric calculations.
	/// </summary>
	public DossierMetricViewModel? Metric { get; init; }

	/// <summary>
	/// Gets or initializes metric snapshots linked to this dossier.
	/// </summary>
	public IReadOnlyList<DossierMetricViewModel> MetricSnapshots { get; init; } = [];

	/// <summary>
	/// Gets or initializes status history records.
	/// </summary>
	public IReadOnlyList<DossierThroughputStatusHistoryViewModel> StatusRows { get; init; } = [];
}
