/*
 * Creates tenants, returning an int, and finds them by external Guid, returning null when absent.
 */
using System;
using System.Threading.Tasks;
using Brateria.Files.DbModel;

namespace Brateria.Files.Repository
{
    public interface ITenantRepository
    {
        Task<int> CreateTenantAsync(Tenant tenant);
        Task<Tenant?> GetTenantByExternalTenantIdAsync(Guid externalTenantId);
    }
}
