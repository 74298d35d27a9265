/*
 * Manages dossier user statuses, listing them with an optional tenant filter and creating,
 * updating by id or deleting one. Each status carries a display type, active and date flags, a
 * text value and a virtual tenant.
 */
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

public interface IDossierStatusService
{
    Task<List<DossierStatusViewModel>> GetAllDossierUserStatuses(Guid? tenantId = null);
    Task UpdateDossierUserStatus(Guid id, DisplayType displayType, bool isActive, bool withDate, string value, Guid virtualTenantId);
    Task CreateDossierUserStatus(DisplayType displayType, bool isActive, bool withDate, string value, Guid virtualTenantId);
    Task DeleteDossierUserStatus(Guid statusId);
}
