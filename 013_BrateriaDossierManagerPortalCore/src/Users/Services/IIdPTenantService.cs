/*
 * Declares listing, lookup by tenant account id, and creation of IdP tenants, each keyed by a
 * tenant account Guid.
 */
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

public interface IIdPTenantService
{
    Task<IReadOnlyCollection<IdPTenantViewModel>> GetIdPTenants();

    Task<IdPTenantViewModel> GetTenantAccountById(Guid tenantAccountId);
    Task CreateIdPTenant(Guid tenantAccountId, string tenantName);
}
