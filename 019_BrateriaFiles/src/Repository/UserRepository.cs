/*
 * Creates users and finds a user by tenant and user external ids through the shared files context.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Files.Context;
using Brateria.Files.DbModel;

namespace Brateria.Files.Repository;

[ScopedLifetime]
internal sealed class UserRepository : IUserRepository
{
    private readonly IFilesDbContext _context;
    
    public UserRepository(IFilesDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The Id is read after the save so it reflects the stored key.
    /// </summary>
    public async Task<int> CreateUserAsync(User user)
    {
        _context.Users.Add(user);
        await _context.SaveChangesAsync();

        return user.Id;
    }

    /// <summary>
    /// Tenant is eagerly included, so the returned user's Tenant is loaded. Both ids must match,
    /// and null is returned otherwise.
    /// </summary>
    public async Task<User?> GetUserByExternalUserIdAsync(Guid externalTenantId, Guid externalUserId)
    {
        return await _context.Users.Include(u => u.Tenant).FirstOrDefaultAsync(u =>
            u.Tenant.ExternalId == externalTenantId && u.ExternalId == externalUserId);
    }
}
