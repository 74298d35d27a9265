namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

/// <summary>
/// Represents paged dossier throughput list data for UI components,
/// including the currently loaded items and pagination state.
/// </summary>
public sealed record DossierThroughputSelectionResult
{
	/// <summary>
	/// Gets the dossiers loaded for the current page window.
	/// </summary>
	public required IReadOnlyList<DossierThroughputViewModel> Dossiers { get; init; }

	/// <summary>
	/// Gets the total number of dossiers available for the selected filters.
	/// </summary>
	public required int TotalAvailable { get; init; }

	/// <summary>
	/// Gets the currently loaded page number.
	/// </summary>
	public required int PageNumber { get; init; }

	/// <summary>
	/// Gets the configured page size.
	/// </summary>
	public required int PageSize { get; init; }

	/// <summary>
	/// Gets the number of dossiers currently loaded.
	/// </summary>
	public required int LoadedCount { get; init; }

	/// <summary>
	/// Gets a value indicating whether additional pages are available.
	/// </summary>
	public bool HasMoreItems { get; init; }
}
