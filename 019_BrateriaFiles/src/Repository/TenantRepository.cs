/*
 * Creates tenants and finds them by external id through the shared files context.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Files.Context;
using Brateria.Files.DbModel;

namespace Brateria.Files.Repository;

[ScopedLifetime]
internal sealed class TenantRepository : ITenantRepository
{
    private readonly IFilesDbContext _context;

    public TenantRepository(IFilesDbContext context)
    {
        _context = context;
    }
    
    /// <summary>
    /// The saved entity's Id is returned after SaveChangesAsync, so it holds whatever key value the
    /// save assigned.
    /// </summary>
    public async Task<int> CreateTenantAsync(Tenant tenant)
    {
        _context.Tenants.Add(tenant);
        
        await _context.SaveChangesAsync();
        
        return tenant.Id;
    }

    public async Task<Tenant?> GetTenantByExternalTenantIdAsync(Guid externalTenantId)
    {
        // Returns null when no tenant has that external id.
        return await _context.Tenants.FirstOrDefaultAsync(t => t.ExternalId == externalTenantId);
    }
}
