/*
 * Finds users by the pair of external tenant and user ids, returning null when absent, and creates
 * users, returning an int.
 */
using System;
using System.Threading.Tasks;
using Brateria.Files.DbModel;

namespace Brateria.Files.Repository
{
    public interface IUserRepository
    {
        Task<User?> GetUserByExternalUserIdAsync(Guid externalTenantId, Guid externalUserId);
        Task<int> CreateUserAsync(User user);
    }
}
