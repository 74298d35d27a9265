/*
 * Reads and writes VirtualTenant rows through the users database context with Entity Framework
 * Core. Lookups return null or an empty list when nothing matches. The two update methods match on
 * both the virtual tenant id and its identity-provider tenant id, and they return without error
 * when that pair is not found.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Users.Context;
using Brateria.Users.DbModel;

namespace Brateria.Users.Repository;

[ScopedLifetime]
internal sealed class VirtualTenantRepository : IVirtualTenantRepository
{
    private readonly IUsersDbContext _context;
    
    public VirtualTenantRepository(IUsersDbContext context)
    {
        _context = context;
    }

    public async Task<IReadOnlyCollection<VirtualTenant>> GetTenantsByIdPTenantIdAsync(Guid tenantAccountId)
    {
        // The list is sorted by Name, so callers get the tenants alphabetically.
        return await _context.VirtualTenants
            .Where(t => t.IdPTenantId == tenantAccountId)
            .OrderBy(t => t.Name)
            .ToListAsync();
    }

    public async Task<VirtualTenant?> GetTenantByIdAsync(Guid tenantId)
    {
        return await _context.VirtualTenants
            .FirstOrDefaultAsync(t => t.Id == tenantId);
    }

    public async Task<Guid> CreateTenantAsync(VirtualTenant virtualTenant)
    {
        _context.VirtualTenants.Add(virtualTenant);
        await _context.SaveChangesAsync();
        // The Id is read after SaveChangesAsync completes, so any key value assigned during the
        // save is what the caller receives.
        return virtualTenant.Id;
    }

    public async Task UpdateVirtualTenantName(Guid virtualTenantId, Guid idpTenantId, string name)
    {
        var existingVirtualTenant =
            _context.VirtualTenants.FirstOrDefault(t => t.Id == virtualTenantId && t.IdPTenantId == idpTenantId);

        if (existingVirtualTenant == null)
        {
            return;
        }

        existingVirtualTenant.Name = name;
        // Update marks every property of the entity as modified, so the save writes the whole row,
        // not only the name.
        _context.VirtualTenants.Update(existingVirtualTenant);

        await _context.SaveChangesAsync();
    }

    public async Task SetDeduplicateDossiers(Guid virtualTenantId, Guid idpTenantId, bool deduplicate)
    {
        var existingVirtualTenant =
            await _context.VirtualTenants.Where(x =>
                x.IdPTenantId == idpTenantId && x.Id == virtualTenantId).FirstOrDefaultAsync();

        if (existingVirtualTenant == null)
        {
            return;
        }

        // The flag is stored exactly as given, so passing false turns deduplication off for this
        // tenant.
        existingVirtualTenant.Deduplicate = deduplicate;
        _context.VirtualTenants.Update(existingVirtualTenant);

        await _context.SaveChangesAsync();
    }
}
