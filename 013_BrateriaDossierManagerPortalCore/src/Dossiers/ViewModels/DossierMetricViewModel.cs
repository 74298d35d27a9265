/*
 * Carries one day's dossier counts for a metric view. The caller sets most values, and three
 * read-only sums roll some of them up.
 */
using System.Globalization;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public class DossierMetricViewModel
{
	public DateOnly Date { get; set; }

	/// <summary>
	/// Shows only day and month with invariant digits, so 5 March appears as 05-03 in any culture
	/// and the year is dropped.
	/// </summary>
	public string FormattedDate => Date.ToString("dd-MM", CultureInfo.InvariantCulture);

	/// <summary>
	/// Adds both combined sums to Total. For example, Total 4 with Processing 1, Validating 2,
	/// Saved 0, Anonymized 3 and Locked 1 gives 4 + 3 + 4 = 11.
	/// </summary>
	public int TotalFormatted => Total + TotalProcessingCombined + TotalAnonymizedCombined;

	public int TotalProcessingCombined => TotalProcessing + TotalValidating + TotalSaved;

	public int TotalAnonymizedCombined => TotalAnonymized + TotalLocked;

	public int Total { get; set; }

	public int TotalInNew { get; set; }

	public int TotalProcessing { get; set; }

	public int TotalValidationReady { get; set; }

	public int TotalValidating { get; set; }

	public int TotalSaved { get; set; }

	public int TotalFinalizing { get; set; }

	public int TotalAnonymized { get; set; }

	public int TotalLocked { get; set; }

	public int TotalError { get; set; }

	public int TotalFailure { get; set; }

	public int TotalQueued { get; set; }

	public int TotalSubsets { get; set; }

	public int TotalRemoved { get; set; }

	public int TotalSaving { get; set; }

	public int TotalStartPages { get; set; }

	public int TotalRemovedPages { get; set; }

	public int TotalRemainingPages { get; set; }

	public int TotalOriginalDocuments { get; set; }

	public int TotalRemainingDocuments { get; set; }

	public int TotalDeduplicatedDocuments { get; set; }

	public int TotalPermanentlyDeletedDocuments { get; set; }

	public int TotalInvolvedUsers { get; set; }
}
