/*
 * Holds filter choices for dossier lists, chosen statuses and deadline states, each starting as an
 * empty collection.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

public class DossierFilterViewModel
{
	public IReadOnlyCollection<DossierStatusViewModel> SelectedStates { get; set; } = new List<DossierStatusViewModel>();

	public List<DeadlineStatus> SelectedDeadlines { get; set; } = [];
}
