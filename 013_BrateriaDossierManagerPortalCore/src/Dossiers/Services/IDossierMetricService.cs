/*
 * Returns dossier metrics over a date range with an optional end date and monthly and weekly
 * flags, or the current metrics.
 */
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

public interface IDossierMetricService
{
    Task<IEnumerable<DossierMetricViewModel>> GetStatisticsByDossierId(int dossierId, DateOnly startDate, DateOnly? endDate, bool monthly, bool weekly);
    Task<DossierMetricViewModel> GetCurrentStatisticsByDossierId(int dossierId);
}
