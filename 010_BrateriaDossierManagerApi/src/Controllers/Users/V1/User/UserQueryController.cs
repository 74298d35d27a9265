/*
 * Answers user lookups: the signed-in user, a user by id, users tied to the signed-in IdP user,
 * and the full user list. Most actions hand their query to MediatR unchanged. GetAllUsers instead
 * chooses, by role, between a tenant-scoped IdP lookup and the caller's query.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.IdPTenant.Query;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Providers;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.User;

[Route("api/users/v1/user")]
[ApiController]
public class UserQueryController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ISignedInUserProvider _userProvider;

    public UserQueryController(ISender sender, ISignedInUserProvider userProvider)
    {
        _sender = sender;
        _userProvider = userProvider;
    }

    [HttpGet("GetSignedInUser")]
    public async ValueTask<GetSignedInUserResponseDto> GetSignedInUser([FromQuery] GetSignedInUserQuery query) => await _sender.Send(query);

    [Authorize(Roles = "IsGlobalAdmin,IsIdpTenantAdmin")]
    [HttpGet("GetAll")]
    public async ValueTask<IEnumerable<IdPUserResponseDto>> GetAllUsers([FromQuery] GetAllUsersQuery query)
    {
        // A caller with the IdP tenant administrator role takes this branch even if they are also
        // a global administrator. The supplied query is ignored, and the result is limited to
        // users of the caller's own tenant.
        if (User.IsInRole("IsIdpTenantAdmin"))
        {
            var signedInUser = _userProvider.GetSignedInUser();
            var tenant = await _sender.Send(new GetIdPTenantByTenantIdQuery
            {
                IdPTenantId = signedInUser.TenantId
            });
            // If no tenant matches the signed-in user's TenantId, the request stops with an
            // exception rather than returning an empty list.
            if (tenant == null)
                throw new RequiredPropertyIsNullException(nameof(tenant));

            var usersFromIdp = await _sender.Send(new GetIdpUsersFromIdpTenantQuery
            {
                IdPTenantId = tenant.Id
            });
            return usersFromIdp;
        }

        // Only global administrators without the IdP tenant role reach this line, because the role
        // attribute admits no one else.
        return await _sender.Send(query);
    }

    [HttpGet("GetById")]
    public async ValueTask<UserResponseDto> GetUserById([FromQuery] GetUserByIdQuery query) => await _sender.Send(query);

    [HttpGet("GetUsersBySignedInUser")]
    public async ValueTask<GetUsersByIdpUserResponseDto> GetUsersBySignedInIdpUser([FromQuery] GetUsersByIdpUserQuery query) => await _sender.Send(query);
}
