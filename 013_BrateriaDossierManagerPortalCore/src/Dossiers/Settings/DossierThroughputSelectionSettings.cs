namespace Brateria.DossierManager.Portal.Core.Dossiers.Settings;

/// <summary>
/// Represents the configurable boundaries for dossier throughput selection.
/// </summary>
public sealed class DossierThroughputSelectionSettings
{
	/// <summary>
	/// The default page size when none (or an invalid value) is configured.
	/// </summary>
	public const int DefaultPageSize = 100;

	/// <summary>
	/// Gets or sets the page size for the dossier throughput grid.
	/// </summary>
	public int PageSize { get; set; } = DefaultPageSize;

	/// <summary>
	/// Gets or sets the earliest date on which Metrics are available.
	/// </summary>
	public DateOnly? MetricsAvailableFrom { get; set; }

	/// <summary>
	/// Gets the resolved page size to use, honoring defaults when properties are missing or invalid.
	/// </summary>
	//empty settings file - fallback to default
	public int EffectivePageSize => PageSize <= 0 ? DefaultPageSize : PageSize;
}
