/*
 * Contract for listing, reading and creating IdP tenants, looked up either by internal id or by
 * the IdP tenant id.
 */
using Brateria.Users.DbModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brateria.Users.Repository;

public interface IIdPTenantRepository
{
    Task<IReadOnlyCollection<IdPTenant>> GetAllIdPTenantsAsync();
    Task<IdPTenant> GetIdPTenantByIdAsync(Guid id);
    Task<IdPTenant> GetIdPTenantByIdPTenantIdAsync(Guid azureTenantId);
    Task CreateIdpTenant(IdPTenant tenant);
}
