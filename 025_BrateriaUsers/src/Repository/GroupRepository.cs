/*
 * Reads and writes Group rows through the injected users database context, with one repository
 * instance per scope. External ids are stored lowercased on create, and every lookup by external
 * id lowercases its argument first, so the caller's casing does not matter. Groups are found by
 * IdP tenant, by virtual tenant or by id. Create, update and delete each save at once; update and
 * delete quietly do nothing when the id is unknown.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Users.Context;
using Brateria.Users.DbModel;

namespace Brateria.Users.Repository;
[ScopedLifetime]
internal sealed class GroupRepository: IGroupRepository
{
    private readonly IUsersDbContext _context;
    public GroupRepository(IUsersDbContext context)
    {
        _context  = context;
    }

    public async Task<Guid> CreateGroup(Group group)
    {
        // Stored lowercased so it equals the lowered argument that every external-id lookup below
        // compares with.
        group.ExternalId = group.ExternalId.ToLowerInvariant();
        _context.Groups.Add(group);
        await _context.SaveChangesAsync();
        return group.Id;
    }
    
   public async Task<List<Group>> GetGroups(string externalId, Guid tenantId)
    {
        // Both the external id and the IdP tenant must match; each group comes with its virtual
        // tenant loaded, and an empty list comes back when nothing matches.
        var extId = externalId.ToLowerInvariant();
        return await _context.Groups
            .Include(g => g.VirtualTenant)
            .Where(g => g.ExternalId == extId && g.IdpTenantId == tenantId)
            .OrderBy(t => t.Name)
            .ToListAsync();
    }

   public async Task<Group?> GetGroupByVirtualTenant(string externalId, Guid virtualTenantId)
   {
       var extId = externalId.ToLowerInvariant();
       return await _context.Groups
           .Where(g => g.ExternalId == extId && g.VirtualTenantId == virtualTenantId)
           .FirstOrDefaultAsync();
   }
    /// <summary>
    /// An unknown tenant gives an empty list, never null.
    /// </summary>
    public async Task<IEnumerable<Group>?> GetGroupsByTenantId(Guid idpTenantId)
    {
        return await _context.Groups
            .Where(g =>g.IdpTenantId == idpTenantId)
            .OrderBy(t => t.Name)
            .ToListAsync();
    }
    public async Task<IEnumerable<Group>?> GetGroupsByVirtualTenantId(Guid VirtualTenantId, Guid idpTenantId)
    {
        // The virtual tenant is found only if it also belongs to the given IdP tenant, so a
        // mismatched pair yields an empty collection; the filtered include loads its groups
        // already sorted by name.
        var virtualTenant = await _context.VirtualTenants
            .Where(g => g.Id == VirtualTenantId && g.IdPTenantId == idpTenantId)
            .Include(x => x.Groups.OrderBy(g=>g.Name))
            .SingleOrDefaultAsync();
        
        return virtualTenant?.Groups ?? [];
    }
    public async Task UpdateGroup(Guid groupId, bool? IsTenantAdministrator, bool? IsTenantCoordinator, bool? IsTenantHandler, bool? IsReadOnly)
    {
        var group = await _context.Groups
            .Where(g =>g.Id == groupId)
            .SingleOrDefaultAsync();
        // An unknown group id is ignored without error.
        if (group == null)
        {
            return;
        }

        // A null argument keeps that flag as stored, so passing only IsReadOnly = true changes
        // that one flag and leaves the other three alone.
        group.IsTenantHandler = IsTenantHandler ?? group.IsTenantHandler;
        group.IsTenantAdministrator = IsTenantAdministrator ?? group.IsTenantAdministrator;
        group.IsTenantCoordinator = IsTenantCoordinator ?? group.IsTenantCoordinator;
        group.IsReadOnly = IsReadOnly ?? group.IsReadOnly;
        
        _context.Groups.Update(group);
        await _context.SaveChangesAsync();
    }
    public async Task DeleteGroup(Guid groupId)
    {
        var group = await _context.Groups.Where(x=>x.Id == groupId).SingleOrDefaultAsync();
        if (group == null)
        {
            return;
        }

        _context.Groups.Remove(group);
        await _context.SaveChangesAsync();
    }
    
    /// <summary>
    /// Returns the users of the specified IdPUser-group within a virtual tenant.
    /// </summary>
    /// <param name="externalId">External Id of the IdPUser-group. <br />
    /// The value is provided by the IdP Tenant application and usually is a Guid.</param>
    /// <param name="virtualTenantId">Id of the virtual tenant which contains the IdPUser-group.</param>
    /// <returns>List of users of the IdPUser-group.</returns>
    public async Task<List<User>> GetUsersByGroup(string externalId,Guid virtualTenantId)
    {
        // Lowered the same way CreateGroup stores external ids.
        var extId = externalId.ToLowerInvariant();
        // The SelectMany projection decides the result: the users of every IdP user of the
        // matching groups, kept only if they are in the same virtual tenant. No Distinct is
        // applied, so a user reached through several paths is listed once per path.
        return await _context.Groups
                    .Where(x => x.ExternalId == extId && x.VirtualTenantId == virtualTenantId)
                    .Include(x => x.IdPUsers)
                        .ThenInclude(x => x.Users
                            .Where(x => x.VirtualTenantId == virtualTenantId))
                    .SelectMany(x => x.IdPUsers.SelectMany(x => x.Users.Where(u => u.VirtualTenantId == virtualTenantId)))
                    .ToListAsync();
    }
    
    public async Task<Group> GetGroupById(Guid groupId)
    {
        // Unlike the other lookups, a missing group throws KeyNotFoundException rather than
        // returning null.
        return await _context.Groups.Where(x=>x.Id == groupId).SingleOrDefaultAsync()  
               ?? throw new KeyNotFoundException($"Group with id {groupId} could not be found");
    }
}
