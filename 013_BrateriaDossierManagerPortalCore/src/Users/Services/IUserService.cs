/*
 * Declares user management and signed-in user access: creating users and login accounts, reading,
 * refreshing or caching the signed-in user, switching virtual tenant, changing roles, removing,
 * listing users and toggling claim logging.
 */
using Brateria.DossierManager.Portal.Core.Users.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

public interface IUserService
{
    Task<Guid> CreateUser(
        Guid userLoginAccountId,
        Guid externalTenantId,
        bool isTenantAdministrator,
        bool isTenantCoordinator,
        bool isTenantHandler,
        bool isTenantReadOnly);

    Task<Guid> CreateUserLoginAccount();

    Task<UserLoginAccountViewModel> GetSignedInUser();

    Task<UserLoginAccountViewModel> RefreshSignedInUser();

    Task UpdateVirtualTenant(Guid userId, Guid tenantId);

    /// <summary>
    /// Role flags are nullable here, unlike in CreateUser, so a call may pass null for a role
    /// instead of true or false.
    /// </summary>
    Task UpdateUserRoles(
        Guid userId,
        bool? IsTenantAdministrator,
        bool? IsTenantCoordinator,
        bool? IsTenantHandler,
        bool? isReadOnly);

    Task RemoveUser(Guid userId);

    Task<IEnumerable<IdPUserViewModel>> GetAllUsers();

    Task<UserViewModel> GetUserById(Guid userId);

    Task<List<UserViewModel>> GetUsersBySignedInUser();

    Task<List<UserViewModel>> SetUserLoginAccount(Guid id);

    Task SetSignedInUserCache();

    Task ToggleLogUserClaims(bool shouldLogUserClaims);
}
