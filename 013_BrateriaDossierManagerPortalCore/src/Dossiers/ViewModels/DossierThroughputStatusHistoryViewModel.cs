namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// Represents a status change record in the throughput view.
/// </summary>
public sealed record DossierThroughputStatusHistoryViewModel
{
	/// <summary>
	/// Gets or initializes status history ID.
	/// </summary>
	public required Guid StatusHistoryId { get; init; }

	/// <summary>
	/// Gets or initializes status.
	/// </summary>
	public required string Status { get; init; }

	/// <summary>
	/// Gets or initializes start timestamp (UTC).
	/// </summary>
	public required DateTime Start { get; init; }

	/// <summary>
	/// Gets or initializes end timestamp (UTC).
	/// </summary>
	public DateTime? End { get; init; }

	/// <summary>
	/// Gets or initializes duration in seconds for this status.
	/// </summary>
	public long? DurationSeconds { get; init; }

	/// <summary>
	/// Gets or initializes comment.
	/// </summary>
	public string? Comment { get; init; }
}
