/*
 * Contract for virtual tenants: creation that returns the new id, lookup by id or by IdP tenant,
 * renaming, and toggling dossier deduplication. Both update methods take the virtual tenant id and
 * the IdP tenant id.
 */
using Brateria.Users.DbModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brateria.Users.Repository;

public interface IVirtualTenantRepository
{
    Task<Guid> CreateTenantAsync(VirtualTenant virtualTenant);
    Task<IReadOnlyCollection<VirtualTenant>> GetTenantsByIdPTenantIdAsync(Guid tenantAccountId);
    Task<VirtualTenant?> GetTenantByIdAsync(Guid tenantId);

    Task UpdateVirtualTenantName(Guid virtualTenantId, Guid idpTenantId, string name);

    Task SetDeduplicateDossiers(Guid virtualTenantId, Guid idpTenantId, bool deduplicate);
}
