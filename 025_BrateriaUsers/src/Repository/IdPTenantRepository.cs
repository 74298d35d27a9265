/*
 * Stores and reads IdP tenant records through the users database context. Creation is keyed on
 * TenantId and does nothing if that value is already taken. The two single lookups use different
 * keys: one matches the record's Id, the other its TenantId.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Users.Context;
using Brateria.Users.DbModel;

namespace Brateria.Users.Repository;
[ScopedLifetime]
internal sealed class IdPTenantRepository: IIdPTenantRepository
{
    private readonly IUsersDbContext _context;
    public IdPTenantRepository(IUsersDbContext context)
    {
        _context  = context;
    }

    public async Task CreateIdpTenant(IdPTenant  tenant)
    {
        // Adds and saves only when no tenant with this TenantId exists; otherwise the call returns
        // without saving or reporting anything.
        if(await _context.IdPTenants.FirstOrDefaultAsync(t=>t.TenantId == tenant.TenantId) == null)
        {
            _context.IdPTenants.Add(tenant);
            await _context.SaveChangesAsync();    
        }
        
    }

    public async Task<IReadOnlyCollection<IdPTenant>> GetAllIdPTenantsAsync()
    {
        var tenants = await _context.IdPTenants
            .OrderBy(t => t.Name)
            .ToListAsync();
        return tenants;
    }

    public async Task<IdPTenant?> GetIdPTenantByIdAsync(Guid id)
    {
        return await _context.IdPTenants.FirstOrDefaultAsync(a => a.Id == id);
    }

    public async Task<IdPTenant?> GetIdPTenantByIdPTenantIdAsync(Guid tenantId)
    {
        return await _context.IdPTenants.FirstOrDefaultAsync(a => a.TenantId == tenantId);;
    }
}
