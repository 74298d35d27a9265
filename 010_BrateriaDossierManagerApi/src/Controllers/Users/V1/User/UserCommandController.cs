/*
 * Exposes user-account commands over HTTP. Each action passes its bound command straight to the
 * MediatR sender and returns whatever the handler yields. Access differs by action: some actions
 * need the global or IdP-tenant admin role, and AcquireToken drops the user requirement in favour
 * of an API-key attribute. The remaining actions fall under the app's default authorization.
 */
using System.Threading.Tasks;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Api.Attributes;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.User;

[Route("api/users/v1/user")]
[ApiController]
public class UserCommandController : ControllerBase
{
    /// <summary>
    /// Single dispatcher for every action. No action does any work of its own beyond sending its
    /// command.
    /// </summary>
    private readonly ISender _sender;

    public UserCommandController(ISender sender)
    {
        _sender = sender;
    }

    [HttpPost("CreateSignedInUserLoginAccount")]
    public async ValueTask<CreateSignedInIdPUserResponseDto> CreateSignedInUserLoginAccount(CreateSignedInIdPUserCommand command)
    {
        var result = await _sender.Send(command);
        return result;
    }
    
    [HttpPost("ToggleLogUserClaims")]
    [Authorize(Roles = "IsGlobalAdmin")]
    public async ValueTask ToggleLogUserClaims(ToggleLogUserClaimsCommand command)
    {
        await _sender.Send(command);
    }

    /// <summary>
    /// AllowAnonymous lifts the signed-in-user requirement, so access to this action rests on the
    /// AuthorizeApiKey attribute instead.
    /// </summary>
    [AllowAnonymous]
    [AuthorizeApiKey]
    [HttpPost("AcquireToken")]
    public async ValueTask<AcquireTokenResponse> AcquireToken(AcquireTokenCommand command)
    {
        var result = await _sender.Send(command);
        return result;
    }

    /// <summary>
    /// The route name and the method name differ: clients call UpdateVirtualTenant, and that call
    /// sends an AssignUserToTenantCommand.
    /// </summary>
    [HttpPatch("UpdateVirtualTenant")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask AddUserToVirtualTenant(AssignUserToTenantCommand command)
    {
        await _sender.Send(command);
    }

    [HttpPatch("RemoveUser")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask RemoveUserFromVirtualTenant(RemoveUserFromTenantCommand command)
    {
        await _sender.Send(command);
    }
    
    [HttpPatch("UpdateRoles")]
    [Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
    public async ValueTask UpdateUserRoles(UpdateUserRolesCommand command)
    {
        await _sender.Send(command);
    }
    
    [HttpPatch("SetCurrentLoginAccount")]
    public async ValueTask SetUserLoginAccount(SetUserLoginAccountCommand command)
    {
        await _sender.Send(command);
    }
}
