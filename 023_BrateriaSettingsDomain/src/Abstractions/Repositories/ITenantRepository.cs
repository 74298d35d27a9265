/*
 * Contract for creating tenants and finding them by Guid or integer id.
 */
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Domain.Abstractions.Repositories;

public interface ITenantRepository
{
    public Task<System.Int32> CreateTenantAsync(Tenant tenant);
    public Task<Tenant?> FindByExternalIdAsync(System.Guid externalTenantId, System.Threading.CancellationToken ct = default);
    /// <summary>
    /// Takes an int, the type of Tenant.Id, not the Guid ExternalId.
    /// </summary>
    public Task<Tenant?> GetByIdAsync(System.Int32 externalTenantId);
}
