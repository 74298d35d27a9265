/*
 * Updates a group by sending the bound UpdateGroupCommand through MediatR. The action returns no
 * body.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Users.Contracts.V1.Group.Command;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.Group;

[Route("api/users/v1/user")]
[ApiController]
public class GroupCommandController : ControllerBase
{
    private readonly ISender _sender;

    public GroupCommandController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// With no class-level policy, this attribute alone gates the action. Because of
    /// [ApiController], the complex command parameter is bound from the request body.
    /// </summary>
    [Authorize(Roles = "IsIdpTenantAdmin,IsGlobalAdmin")]
    [HttpPatch("Update")]
    public async ValueTask UpdateGroup(UpdateGroupCommand command)
    {
        await _sender.Send(command);
    }
}
