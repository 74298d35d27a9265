/*
 * Reads and updates two kinds of user record through the EF Core context: IdPUser, the login
 * identity inside an IdP tenant, and User, one account per virtual tenant that points back to its
 * IdPUser. Lookups resolve an IdPUser by user name, unique identifier or tenant, then load its
 * User accounts, filtered by virtual tenant and IsActive. Writes change tracked entities and call
 * SaveChangesAsync at once, so each public write is its own save. Across calls the code keeps one
 * rule: at most one User per IdPUser has IsCurrentUserForLoginAccount set. CreateUserAsync,
 * RemoveUserFromTenantAsync and SetUserLoginAccount maintain that flag.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Context;
using Brateria.Users.DbModel;

namespace Brateria.Users.Repository;

[ScopedLifetime]
internal sealed class UserRepository(IUsersDbContext context) : IUserRepository
{
    private readonly IUsersDbContext _context = context;

    #region Create
    public async Task<IdPUser> GetUserByUsernameAndIdPTenantId(string username, Guid idPTenantId, Guid? virtualTenantId)
    {
        // Matches on the external TenantId, not the primary key, and uses the synchronous First,
        // so an unknown idPTenantId throws InvalidOperationException before any user query runs.
        var tenant = _context.IdPTenants.First(t => t.TenantId == idPTenantId);

        if (virtualTenantId == null)
        {
            // FirstAsync throws when no user with this name exists in the tenant. The user is then
            // loaded again through GetIdPUserAndCurrentUserAsync so that every User account is
            // included.
            var idpUser = await _context.IdPUsers.Where(u => u.UserName == username).FirstAsync(u => u.IdPTenantId == tenant.Id);
            var idpUserWithCurrentUser = await GetIdPUserAndCurrentUserAsync(idPTenantId, idpUser.UserUniqueIdentifier);
            if (idpUserWithCurrentUser is null)
            {
                throw new RequiredPropertyIsNullException("user");
            }
            return idpUserWithCurrentUser;
        }
        else
        {
            // The filtered Include fills Users only with the accounts in the requested virtual
            // tenant. The collection is empty when the login has no account there.
            var idpUser = await _context.IdPUsers.Where(u => u.UserName == username)
                .Include(u => u.Users.Where(uA => uA.VirtualTenantId == virtualTenantId))
                .FirstAsync(u => u.IdPTenantId == tenant.Id);
            return idpUser;
        }
    }

    public async Task<User> GetUserByIdAsync(Guid userId)
    {
        var user = await _context.Users.Include(u => u.IdPUser).FirstOrDefaultAsync(u => u.Id == userId);
        return user is null ? throw new KeyNotFoundException(nameof(userId)) : user;
    }

    public async Task<User> GetActiveUserByIdAsync(Guid userId)
    {
        // IdPUser is not included here, so this query does not load that navigation. An inactive
        // or unknown id throws the same KeyNotFoundException.
        var user = await _context.Users.Where(u => u.IsActive).FirstOrDefaultAsync(u => u.Id == userId);
        return user is null ? throw new KeyNotFoundException(nameof(userId)) : user;
    }

    public async Task<IdPUser?> GetIdPUserByIdAsync(Guid userId)
    {
        var user = await _context.IdPUsers.FirstOrDefaultAsync(u => u.Id == userId);
        return user;
    }

    public async Task<Guid> CreateIdPUserAsync(IdPUser user)
    {
        _context.IdPUsers.Add(user);
        // Id is read after saving, so the returned value is the key the entity holds once it is
        // persisted.
        await _context.SaveChangesAsync();
        return user.Id;
    }

    public async Task<IEnumerable<IdPUser>> GetAllIdPUsers()
    {
        var idPUsers = await _context.IdPUsers.OrderBy(t => t.UserName).ToListAsync();
        return idPUsers;
    }

    public async Task<IEnumerable<IdPUser>> GetAllIdPUsersByIdPTenantId()
    {
        var idPUsers = await _context.IdPUsers.OrderBy(t => t.UserName).ToListAsync();
        return idPUsers;
    }

    public async Task<IdPUser?> GetIdPUserAndCurrentUserAsync(Guid IdPTenantId, string UserUniqueIdentifier)
    {
        // The tenant is matched through IdPTenant.TenantId, the same external id used by
        // GetUserByUsernameAndIdPTenantId. All User accounts are loaded, active or not.
        var idPUserWithCurrentUserLoginAccount = await _context.IdPUsers
            .Include(a => a.Users)
            .FirstOrDefaultAsync(a => a.IdPTenant.TenantId == IdPTenantId
                && a.UserUniqueIdentifier == UserUniqueIdentifier);
        return idPUserWithCurrentUserLoginAccount;
    }

    public async Task<IdPUser?> GetIdPUserByUserUniqueIdentifier(string UserUniqueIdentifier)
    {
        var idPUserWithCurrentUserLoginAccount = await _context.IdPUsers
            .FirstOrDefaultAsync(u => u.UserUniqueIdentifier == UserUniqueIdentifier);
        return idPUserWithCurrentUserLoginAccount;
    }

    /// <summary>
    /// Get all users, where User.IdPUser.UserName is sorted
    /// </summary>
    /// <param name="virtualTenantId"></param>
    /// <returns></returns>
    /// <exception cref="RequiredPropertyIsNullException"></exception>
    public async Task<IEnumerable<User>> GetUsersByVirtualTenantId(Guid virtualTenantId)
    {
        var tenant = await _context.VirtualTenants.FirstOrDefaultAsync(t => t.Id == virtualTenantId);
        if (tenant is null)
        {
            throw new RequiredPropertyIsNullException("tenant");
        }

        // The tenant's IdPTenantId narrows the users to logins from that IdP tenant before the
        // virtual-tenant and IsActive filters apply.
        var users = await _context.Users.Include(u => u.IdPUser)
            .Where(u => u.IdPUser.IdPTenantId == tenant.IdPTenantId) // Dont show accounts from other tenants
            .Where(u => u.IdPUser.IsGlobalAdmin == false) // Dont show Global administrators
             .Where(u => u.VirtualTenantId == virtualTenantId && u.IsActive)
             .OrderBy(u => u.IdPUser.UserName).ToListAsync();
        return users;
    }
    #endregion

    public async Task<IEnumerable<User>> GetAllUsersByVirtualTenantId(Guid virtualTenantId)
    {
        var users = await _context.Users.Include(u => u.IdPUser)
             .Where(u => u.VirtualTenantId == virtualTenantId && u.IsActive)
             .OrderBy(u => u.IdPUser.UserName).ToListAsync();
        return users;
    }

    public async Task<IEnumerable<IdPUser>> GetIdpUsersByIdpTenantId(Guid idpTenantId)
    {
        var idpUsersOfIdpTenant = await _context.IdPUsers.Where(u => u.IdPTenantId == idpTenantId).OrderBy(t => t.UserName).ToListAsync();
        return idpUsersOfIdpTenant;
    }

    public async Task<IdPUser?> GetIdpUserByUserId(Guid userId)
    {
        // Returns null both when no User has this id and when its IdPUser is not loaded.
        var currentUser = await _context.Users.Include(u => u.IdPUser).Where(u => u.Id == userId).FirstOrDefaultAsync();
        if (currentUser == null)
        {
            return null;
        }
        else
        {
            return currentUser.IdPUser;
        }
    }

    /// <summary>
    /// Create a new user or add usser to virtual tenant if that user already exists in idp tenant or other virtual tenant.
    /// </summary>
    /// <param name="user"></param>
    /// <returns></returns>
    /// <exception cref="Exception"></exception>
    public async Task<Guid> CreateUserAsync(User user)
    {
        try
        {
            // Set IsCurrentUserForLoginAccount
            List<User> existingUserLoginAccounts = [.. _context.Users.Where(u => u.IdPUserId == user.IdPUserId)];
            // This is the account for the same login in the target virtual tenant, active or not.
            // The snapshot above still holds it, so its flag counts in the check below.
            var existingUserToVirtualTenant = await _context.Users.Where(u => u.IdPUserId == user.IdPUserId && u.VirtualTenantId == user.VirtualTenantId).FirstOrDefaultAsync();
            if (existingUserToVirtualTenant != null)
            {
                // Hvis brugeren laves ind i en tenant hvor de allerede eksisterer, s奸 s忙t dem til aktiv. Det kan de godt v忙re i forvejen.
                existingUserToVirtualTenant.IsTenantAdministrator = user.IsTenantAdministrator;
                existingUserToVirtualTenant.IsTenantCoordinator = user.IsTenantCoordinator;
                existingUserToVirtualTenant.IsTenantHandler = user.IsTenantHandler;
                existingUserToVirtualTenant.IsReadOnly = user.IsReadOnly;
                user = existingUserToVirtualTenant;
                user.IsActive = true;
            }

            // Hvis der i brugerens virksomhed ikke er andre brugerkonti oprettet, s忙t til hovedbrugerkonto
            if (!existingUserLoginAccounts.Any(e => e.IsCurrentUserForLoginAccount))
            {
                user.IsCurrentUserForLoginAccount = true;
            }

            if (existingUserToVirtualTenant == null)
            {
                // Only a new User is added; the reused entity is already tracked, so saving writes
                // its changes.
                _context.Users.Add(user);
            }
            await _context.SaveChangesAsync();
            return user.Id;
        }
        catch
        {
            throw;
        }
    }

    public async Task AssignUserToTenant(User user, Guid virtualTenantId)
    {
        // This relies on user being tracked by this context; otherwise SaveChangesAsync has no
        // change to write.
        user.VirtualTenantId = virtualTenantId;
        user.IsActive = true;
        await _context.SaveChangesAsync();
    }

    public async Task RemoveUserFromTenantAsync(User user)
    {
        User? newCurrentUserForLoginAccounts = null;

        // Hvis brugeren, der skal fjernes, var den brugerkonto, som loginkontoen er forbundet med, s忙t start en anden brugerkonto til hovedbrugerkonto.
        if (user.IsCurrentUserForLoginAccount)
        {
            // The successor is the first other active account of the same login. If none exists,
            // no account holds the flag until CreateUserAsync sets it on a later create.
            newCurrentUserForLoginAccounts = await _context.Users
                .FirstOrDefaultAsync(u => u.IdPUserId == user.IdPUserId && u.Id != user.Id && u.IsActive);
        }
        if (newCurrentUserForLoginAccounts is not null)
        {
            newCurrentUserForLoginAccounts.IsCurrentUserForLoginAccount = true;
        }

        // Removal is a soft delete: the row stays, it is deactivated and loses the flag, so
        // CreateUserAsync can revive it later.
        user.IsActive = false;
        user.IsCurrentUserForLoginAccount = false;
        await _context.SaveChangesAsync();
    }

    public async Task UpdateUserRoles(Guid userId, bool? isTenantAdministrator, bool? isTenantCoordinator, bool? isTenantHandler, bool? isReadOnly)
    {
        // A null argument leaves that role unchanged. For example, (true, null, false, null) sets
        // administrator true and handler false and keeps coordinator and read-only as they were.
        var user = await GetUserByIdAsync(userId);

        if (user != null)
        {
            // Opdaterer hver egenskab uafh忙ngigt
            if (isTenantAdministrator is not null)
            {
                user.IsTenantAdministrator = isTenantAdministrator.Value;
            }
            if (isTenantCoordinator is not null)
            {
                user.IsTenantCoordinator = isTenantCoordinator.Value;
            }
            if (isTenantHandler is not null)
            {
                user.IsTenantHandler = isTenantHandler.Value;
            }
            if (isReadOnly is not null)
            {
                user.IsReadOnly = isReadOnly.Value;
            }
            await _context.SaveChangesAsync();
        }
    }

    public async Task<IReadOnlyCollection<User>> GetUsersWithVirtualTenantsByIdpUserId(Guid IdPTenantId, string UserUniqueIdentifier)
    {
        var idPUser = await GetIdPUserAndCurrentUserAsync(IdPTenantId, UserUniqueIdentifier);
        if (idPUser is null)
        {
            throw new DBConcurrencyException("User does not exist. This error should not occur.");
        }

        // Returns only active accounts, with VirtualTenant loaded, sorted by tenant name for
        // display.
        var usersWithVirtualTenants = await _context.Users
            .Include(u => u.VirtualTenant)
            .Where(u => u.IdPUserId == idPUser.Id && u.IsActive)
            .OrderBy(u => u.VirtualTenant.Name)
            .ToListAsync();

        return usersWithVirtualTenants;
    }

    public async Task SetUserLoginAccount(User newUserLoginAccount)
    {
        var allUserLoginAccounts = await _context.Users
            .Where(u => u.IsCurrentUserForLoginAccount == true && u.IdPUserId == newUserLoginAccount.IdPUserId)
            .ToListAsync();

        if (allUserLoginAccounts is null)
        {
            throw new DbUpdateConcurrencyException("An error occurred while getting the currentUserLoginAccount. Make sure ");
        }

        // U忙ndre currentUserLoginAccount til false og s忙t den nye til true.
        allUserLoginAccounts.ForEach(user => user.IsCurrentUserForLoginAccount = false);
        newUserLoginAccount.IsCurrentUserForLoginAccount = true;
        await _context.SaveChangesAsync();
    }

    public async Task<List<string>> GetUserNamesByIdsAsync(List<Guid> userIds)
    {
        // The result follows no order and has no link back to the ids. Ids with no matching User
        // give no name.
        return await _context.Users.Where(x => userIds.Contains(x.Id)).Select(x => x.IdPUser.UserName).ToListAsync();
    }

    public async Task<IReadOnlyDictionary<string, Guid>> GetActiveUserIdsByUserNamesAndVirtualTenantIdAsync(Guid virtualTenantId, IReadOnlyCollection<string> userNames)
    {
        // Drops blank names, trims, removes "system" in any case, and removes case-insensitive
        // duplicates. For example, [" Anna ", "anna", "", "SYSTEM"] becomes ["Anna"].
        var normalizedUserNames = userNames
            .Where(userName => !string.IsNullOrWhiteSpace(userName))
            .Select(userName => userName.Trim())
            .Where(userName => !string.Equals(userName, "system", StringComparison.OrdinalIgnoreCase))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (normalizedUserNames.Count == 0)
        {
            // Returns early, so an empty or all-ignored input makes no database query.
            return new Dictionary<string, Guid>(StringComparer.OrdinalIgnoreCase);
        }

        var normalizedLookup = normalizedUserNames.ToHashSet(StringComparer.OrdinalIgnoreCase);

        // All active users of the tenant are loaded and matched in memory, because the comparison
        // trims and ignores case.
        var users = await _context.Users
            .Include(user => user.IdPUser)
            .Where(user => user.VirtualTenantId == virtualTenantId && user.IsActive)
            .ToListAsync();

        // When several accounts share a trimmed name that differs only by case, the first one's Id
        // wins. The key is that account's stored name, trimmed, and the dictionary's comparer
        // ignores case, so a lookup of "ANNA" finds "Anna".
        return users
            .Where(user => normalizedLookup.Contains(user.IdPUser.UserName.Trim()))
            .GroupBy(user => user.IdPUser.UserName.Trim(), StringComparer.OrdinalIgnoreCase)
            .ToDictionary(group => group.Key, group => group.First().Id, StringComparer.OrdinalIgnoreCase);
    }

    public async Task<IdPUser?> GetIdpUsersByUserUniqueIdentifier(string userUniqueIdentifier)
    {
        var currentUser = await _context.IdPUsers.Include(i => i.IdPTenant).Where(i => i.UserUniqueIdentifier == userUniqueIdentifier).FirstOrDefaultAsync();
        if (currentUser is null)
        {
            return null;
        }

        return currentUser;
    }

    public async Task AddGroupsToUser(Guid idpUserId, List<string> groupIds)
    {
        // Group ids with no matching ExternalId are ignored.
        var groups = await _context.Groups.Where(x => groupIds.Contains(x.ExternalId)).ToListAsync();
        // The Include loads the current memberships, so the assignment below replaces them: groups
        // missing from groupIds are removed from the user.
        var user = await _context.IdPUsers.Include(x => x.Groups).FirstOrDefaultAsync(x => x.Id == idpUserId)
            ?? throw new KeyNotFoundException($"IdPUser not found with IdPUserId {idpUserId}");
        user.Groups = groups;
        await _context.SaveChangesAsync();
    }

    public async Task<IReadOnlyCollection<User>> GetUsersByIdsAsync(List<Guid> ids)
    {
        return await _context.Users.Include(x => x.IdPUser).Where(x => ids.Contains(x.Id)).ToListAsync();
    }
}
