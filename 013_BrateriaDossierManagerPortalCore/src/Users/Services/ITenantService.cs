/*
 * Declares tenant management under an IdP tenant: creating, renaming, listing, reading one,
 * listing its users and setting the deduplicate-dossiers flag.
 */
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

public interface ITenantService
{
    Task<Guid> CreateTenant(Guid idPTenantId, string tenantName);

    Task UpdateTenantName(
        Guid tenantId,
        Guid idpTenantId,
        string tenantName);

    Task<IReadOnlyCollection<TenantViewModel>> GetTenantsByIdPTenantId(
        Guid idPTenantId);

    Task<TenantViewModel> GetTenantById(Guid tenantId);


    Task<IEnumerable<UserViewModel>> GetUsersByTenantId(Guid tenantId);

    /// <summary>
    /// Takes both the IdP tenant id and the virtual tenant id, as UpdateTenantName also does.
    /// </summary>
    Task UpdateTenantDeduplicateDossiers(
        Guid idpTenantId,
        Guid virtualTenantId,
        bool value);
}
