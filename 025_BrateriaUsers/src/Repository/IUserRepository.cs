/*
 * Contract for user persistence on two levels. IdP users are identified within an IdP tenant by
 * username or by unique identifier. User records belong to virtual tenants. Besides lookups and
 * creation, it covers assigning users to tenants and removing them, updating role flags, setting a
 * login account, attaching groups by id, and mapping user names to ids.
 */
using Brateria.Users.DbModel;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brateria.Users.Repository;

public interface IUserRepository
{
    Task<IdPUser> GetUserByUsernameAndIdPTenantId(string username, Guid idPTenantId, Guid? virtualTenantId);

    Task<User?> GetUserByIdAsync(Guid userId);
    /// <summary>
    /// Declares a non-nullable User, whereas GetUserByIdAsync may return null.
    /// </summary>
    Task<User> GetActiveUserByIdAsync(Guid userId);

    Task<IdPUser?> GetIdPUserByIdAsync(Guid userId);

    Task<List<string>> GetUserNamesByIdsAsync(List<Guid> userIds);

    /// <summary>
    /// Returns a read-only dictionary keyed by name, with the matching user id as value, limited to
    /// one virtual tenant.
    /// </summary>
    Task<IReadOnlyDictionary<string, Guid>> GetActiveUserIdsByUserNamesAndVirtualTenantIdAsync(Guid virtualTenantId, IReadOnlyCollection<string> userNames);
    Task<IdPUser?> GetIdPUserAndCurrentUserAsync(Guid idPTenantId, string userUniqueIdentifier);

    Task<Guid> CreateIdPUserAsync(IdPUser user);

    Task<Guid> CreateUserAsync(User user);

    Task<IEnumerable<User>> GetUsersByVirtualTenantId(Guid virtualTenantId);

    Task<IEnumerable<User>> GetAllUsersByVirtualTenantId(Guid virtualTenantId);

    Task<IEnumerable<IdPUser>> GetIdpUsersByIdpTenantId(Guid idpTenantId);

    Task AssignUserToTenant(User user, Guid tenantId);
    Task RemoveUserFromTenantAsync(User user);
    Task UpdateUserRoles(Guid userId, bool? isTenantAdministrator, bool? isTenantCoordinator, bool? isTenantHandler, bool? isReadOnly);

    Task<IEnumerable<IdPUser>> GetAllIdPUsers();
    Task<IdPUser?> GetIdpUserByUserId(Guid userId);

    Task<IdPUser?> GetIdpUsersByUserUniqueIdentifier(string userUniqueIdentifier);


    /// <summary>
    /// Takes both the IdP tenant id and the unique identifier, because the identifier alone is only
    /// looked up by GetIdpUsersByUserUniqueIdentifier.
    /// </summary>
    Task<IReadOnlyCollection<User>> GetUsersWithVirtualTenantsByIdpUserId(Guid IdPTenantId, string UserUniqueIdentifier);

    Task SetUserLoginAccount(User user);

    Task AddGroupsToUser(Guid idpUserId, List<string> groupIds);

    Task<IReadOnlyCollection<User>> GetUsersByIdsAsync(List<Guid> ids);
}
