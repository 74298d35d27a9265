/*
 * Tenant storage contract: create a tenant, returning an int, or look one up by external Guid.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface ITenantRepository
{
    Task<int> CreateTenantAsync(Tenant tenant);
    Task<Tenant> GetTenantByExternalTenantIdAsync(Guid externalTenantId);
}
