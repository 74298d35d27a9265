/*
 * Provides the portal's user operations: creating users and login accounts, reading and caching
 * the signed-in user, changing roles, tenants and the current login account, and listing or
 * fetching users. Every call goes through the downstream API handler. Most routes are under the
 * users API, but user creation goes to the dossier manager API, and the aliases below bind the
 * create user names to the dossier manager contracts. Replies are mapped to view models by the
 * injected creators. The signed-in user is kept in the injected cache: GetSignedInUser reads it
 * first, and GetSignedInUser on a miss, RefreshSignedInUser and SetSignedInUserCache write it.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;

using CreateUserCommand = Brateria.DossierManager.Contracts.V1.User.Command.CreateUserCommand;
using CreateUserRequestDto = Brateria.DossierManager.Contracts.V1.User.Dto.CreateUserRequestDto;
using CreateUserResponseDto = Brateria.DossierManager.Contracts.V1.User.Dto.CreateUserResponseDto;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

/// <inheritdoc cref="IUserService"/>
[ScopedLifetime]
internal sealed class UserService : IUserService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ISignedInUserCache _signedInUserCache;
    private readonly ICreator<IdPUserResponseDto, IdPUserViewModel> _idpUserCreator;
    private readonly ICreator<UserResponseDto, UserViewModel> _userViewModelCreator;
    private readonly ICreator<GetSignedInUserResponseDto, UserLoginAccountViewModel> _userLoginAccountViewModelCreator;
    /// <summary>
    /// Base for the users API user routes; several methods spell out the full path under the same
    /// prefix instead.
    /// </summary>
    private readonly string _basePath = "api/users/v1/user";

    /// <summary>
    /// The constructor for this class
    /// </summary>
    /// <param name="downstreamApi"></param>
    /// <param name="signedInUserCache"></param>
    /// <param name="userLoginAccountViewModelCreator"></param>
    /// <param name="idpUserCreator"></param>
    /// <param name="userViewModelCreator"></param>
    public UserService(IDownstreamApiHandler downstreamApi, ISignedInUserCache signedInUserCache, ICreator<GetSignedInUserResponseDto, UserLoginAccountViewModel> userLoginAccountViewModelCreator,
        ICreator<IdPUserResponseDto, IdPUserViewModel> idpUserCreator, ICreator<UserResponseDto, UserViewModel> userViewModelCreator)
    {
        _downstreamApi = downstreamApi;
        _signedInUserCache = signedInUserCache;
        _userLoginAccountViewModelCreator = userLoginAccountViewModelCreator;
        _idpUserCreator = idpUserCreator;
        _userViewModelCreator = userViewModelCreator;
    }

    /// <summary>
    /// Creates a new user and inserts it into the database with a downstream call
    /// </summary>
    /// <param name="userLoginAccountId"></param>
    /// <param name="externalTenantId"></param>
    /// <param name="isTenantAdministrator"></param>
    /// <param name="isTenantCoordinator"></param>
    /// <param name="isTenantHandler"></param>
    /// <param name="isTenantReadOnly"></param>
    /// <returns></returns>
    /// <exception cref="HttpRequestException"></exception>
    public async Task<Guid> CreateUser(Guid userLoginAccountId, Guid externalTenantId, bool isTenantAdministrator, bool isTenantCoordinator, bool isTenantHandler, bool isTenantReadOnly)
    {
        // The flags go to the dossier manager's create user request as given; isTenantReadOnly
        // fills the IsReadOnly field.
        var newUser = new CreateUserCommand()
        {
            User = new CreateUserRequestDto()
            {
                IdPUserId = userLoginAccountId,
                ExternalTenantId = externalTenantId,
                IsTenantAdministrator = isTenantAdministrator,
                IsTenantCoordinator = isTenantCoordinator,
                IsTenantHandler = isTenantHandler,
                IsReadOnly = isTenantReadOnly
            }
        };

        // Posted to the dossier manager API rather than under the users API base path.
        var getCasesByTypeCodeApiPath = "api/dossiermanager/v1/user";
        var createUserResponseDto = await _downstreamApi.PostAsync<CreateUserCommand, CreateUserResponseDto>(newUser, getCasesByTypeCodeApiPath);

        // A null reply and a null ExternalUserId both lead to the exception below, never to a
        // default Guid.
        if (createUserResponseDto?.ExternalUserId is not null)
        {
            return createUserResponseDto.ExternalUserId.Value;
        }

        // CreateUserLoginAccount and TenantService.CreateTenant use the same exception type and
        // message.
        throw new HttpRequestException("Response was empty.");
    }

    /// <summary>
    /// Creates a new user login account based on the signin info
    /// </summary>
    /// <returns></returns>
    /// <exception cref="HttpRequestException"></exception>
    public async Task<Guid> CreateUserLoginAccount()
    {
        // The command is sent with no properties set, and the reply's IdPUserId is what this
        // method hands back.
        var getCasesByTypeCodeApiPath = _basePath + "/CreateSignedInUserLoginAccount";
        var dto = new CreateSignedInIdPUserCommand();
        var response = await _downstreamApi.PostAsync<CreateSignedInIdPUserCommand, CreateSignedInIdPUserResponseDto>(dto, getCasesByTypeCodeApiPath);

        // Only a non-null reply with a non-null IdPUserId returns; anything else throws below.
        if (response?.IdPUserId != null)
        {
            return response.IdPUserId.Value;
        }

        throw new HttpRequestException("Response was empty.");
    }

    /// <inheritdoc />
    public async Task<UserLoginAccountViewModel?> GetSignedInUser()
    {
        // Cache first: a cached account is returned without any downstream call.
        var accountViewModel = _signedInUserCache.GetSignedInUser();

        if (accountViewModel is not null)
        {
            return accountViewModel;
        }

        var getCasesByTypeCodeApiPath = _basePath + "/GetSignedInUser";
        // On a miss the signed-in user is fetched, mapped and stored so the next call finds it in
        // the cache.
        var response = await _downstreamApi.GetAsync<GetSignedInUserResponseDto>(getCasesByTypeCodeApiPath);

        if (response is not null)
        {
            accountViewModel = await _userLoginAccountViewModelCreator.CreateAsync(response);
            // Storing before returning means the cached instance is the same one the caller
            // receives.
            _signedInUserCache.AddSignedInUser(accountViewModel);

            return accountViewModel;
        }

        // A null reply leaves the cache as it was and returns null.
        return null;
    }

    /// <summary>
    /// Same fetch as GetSignedInUser but without the cache read, so the stored account is replaced
    /// whenever the API answers.
    /// </summary>
    public async Task<UserLoginAccountViewModel?> RefreshSignedInUser()
    {
        var getCasesByTypeCodeApiPath = _basePath + "/GetSignedInUser";

        var response = await _downstreamApi.GetAsync<GetSignedInUserResponseDto>(getCasesByTypeCodeApiPath);

        if (response is not null)
        {
            var accountViewModel = await _userLoginAccountViewModelCreator.CreateAsync(response);
            _signedInUserCache.AddSignedInUser(accountViewModel);

            return accountViewModel;
        }

        // If the API returns null, the account already in the cache stays in place.
        return null;
    }

    /// <summary>
    /// Updates the virtual tenant of a user within the application
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="tenantId"></param>
    /// <returns></returns>
    public async Task UpdateVirtualTenant(Guid userId, Guid tenantId)
    {
        // Moves the user to another virtual tenant with a PATCH carrying the user id and tenant
        // id.
        var updateVirtualTenantApiPath = "api/users/v1/user/UpdateVirtualTenant";

        var updateVirtualTenantCommand = new AssignUserToTenantCommand()
        {
            User = new AssignUserToTenantRequestDto()
            {
                UserId = userId,
                TenantId = tenantId
            }
        };

        // No reply is read; the call completes when the handler's PATCH completes.
        await _downstreamApi.PatchAsync(updateVirtualTenantCommand, updateVirtualTenantApiPath);
    }

    /// <summary>
    /// Updates the roles of a user within the application
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="IsTenantAdministrator"></param>
    /// <param name="IsTenantCoordinator"></param>
    /// <param name="IsTenantHandler"></param>
    /// <param name="isReadOnly"></param>
    /// <returns></returns>
    public async Task UpdateUserRoles(Guid userId, bool? IsTenantAdministrator, bool? IsTenantCoordinator, bool? IsTenantHandler, bool? isReadOnly)
    {
        // The role flags are nullable and are passed to the UpdateRoles route unchanged, null
        // included.
        var updateVirtualTenantApiPath = "api/users/v1/user/UpdateRoles";

        var updateVirtualTenantCommand = new UpdateUserRolesCommand()
        {
            User = new UpdateUserRolesRequestDto()
            {
                UserId = userId,
                IsTenantAdministrator = IsTenantAdministrator,
                IsTenantHandler = IsTenantHandler,
                IsTenantCoordinator = IsTenantCoordinator,
                IsReadOnly = isReadOnly
            }
        };

        await _downstreamApi.PatchAsync(updateVirtualTenantCommand, updateVirtualTenantApiPath);
    }

    /// <summary>
    /// Removes a user from the auth side and the tenant side
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public async Task RemoveUser(Guid userId)
    {
        // Removal is sent as a PATCH carrying only the user id, not as a DELETE.
        var updateVirtualTenantApiPath = "api/users/v1/user/RemoveUser";

        var updateVirtualTenantCommand = new RemoveUserFromTenantCommand()
        {
            User = new RemoveUserFromTenantRequestDto()
            {
                UserId = userId
            }
        };

        await _downstreamApi.PatchAsync(updateVirtualTenantCommand, updateVirtualTenantApiPath);
    }

    /// <summary>
    /// Gets the user tenants based on the IdP user
    /// </summary>
    /// <returns></returns>
    public async Task<List<UserViewModel>> GetUsersBySignedInUser()
    {
        var getUserTenantsApiPath = "api/users/v1/user/GetUsersBySignedInUser";

        // The query is sent with no properties set.
        var query = new GetUsersByIdpUserQuery();

        var dossierResult = await _downstreamApi.GetAsync<GetUsersByIdpUserQuery, GetUsersByIdpUserResponseDto>(query, getUserTenantsApiPath);

        // A null reply and a null Users collection both yield an empty list.
        if (dossierResult != null && dossierResult.Users is not null)
        {
            // Each user DTO is mapped by the view model creator through SelectAsync, and the
            // results are collected into a List.
            return (await dossierResult.Users.SelectAsync(async u => await _userViewModelCreator.CreateAsync(u))).ToList();
        }

        return [];
    }

    /// <summary>
    /// Sets the user login account of the idp user based on a tenantId
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public async Task<List<UserViewModel>> SetUserLoginAccount(Guid id)
    {
        var setCurrentLoginAccountApiPath = "api/users/v1/user/SetCurrentLoginAccount";

        var command = new SetUserLoginAccountCommand
        {
            Id = id
        };

        // The PATCH must finish before the cache reload below, or the cache could be filled with
        // the account that was current before the change.
        await _downstreamApi.PatchAsync(command, setCurrentLoginAccountApiPath);

        await SetSignedInUserCache();

        return [];
    }

    /// <summary>
    /// Sets the IdP user cache
    /// </summary>
    /// <returns></returns>
    public async Task SetSignedInUserCache()
    {
        // Fetches the signed-in user again and overwrites the cache entry; a null reply leaves the
        // cache unchanged.
        var getSignedInUserApiPath = _basePath + "/GetSignedInUser";

        var response = await _downstreamApi.GetAsync<GetSignedInUserResponseDto>(getSignedInUserApiPath);

        if (response != null)
        {
            var accountViewModel = await _userLoginAccountViewModelCreator.CreateAsync(response);
            _signedInUserCache.AddSignedInUser(accountViewModel);
        }
    }

    /// <summary>
    /// Sends the claim logging flag as a POST to ToggleLogUserClaims; no reply is read.
    /// </summary>
    public async Task ToggleLogUserClaims(bool shouldLogUserClaims)
    {
        var getGroupsApiPath = _basePath + "/ToggleLogUserClaims";

        var toggleLogUserClaimsCommand = new ToggleLogUserClaimsCommand
        {
            ShouldLogClaims = shouldLogUserClaims,
        };

        await _downstreamApi.PostAsync(toggleLogUserClaimsCommand, getGroupsApiPath);
    }

    /// <summary>
    /// Gets all users from all tenants
    /// </summary>
    /// <returns></returns>
    public async Task<IEnumerable<IdPUserViewModel>> GetAllUsers()
    {
        var getAllUsersApiPath = "api/users/v1/user/GetAll";

        // The GetAll route takes no query; each IdP user DTO is mapped by the IdP user creator,
        // and a null reply gives an empty sequence.
        var apiResponse = await _downstreamApi.GetAsync<IEnumerable<IdPUserResponseDto>>(getAllUsersApiPath);

        if (apiResponse is not null)
        {
            return await apiResponse.SelectAsync(_idpUserCreator.CreateAsync);
        }

        return [];
    }

    /// <summary>
    /// Gets a single user from the application by its user identifier
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public async Task<UserViewModel?> GetUserById(Guid userId)
    {
        // Fetches one user by id; a null reply returns null instead of throwing as the create
        // methods do.
        var getUserByIdApiPath = "api/users/v1/user/GetById";

        var getUserByIdQuery = new GetUserByIdQuery()
        {
            Id = userId
        };

        var apiResponse = await _downstreamApi.GetAsync<GetUserByIdQuery, UserResponseDto>(getUserByIdQuery, getUserByIdApiPath);

        if (apiResponse is not null)
        {
            return await _userViewModelCreator.CreateAsync(apiResponse);
        }

        return null;
    }
}
