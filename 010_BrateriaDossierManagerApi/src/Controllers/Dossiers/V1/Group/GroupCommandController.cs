/*
 * Assigns groups to a dossier by forwarding the command through MediatR, with no response body.
 * The action admits coordinators, tenant administrators, identity-provider tenant administrators
 * and global administrators.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Group;

[Route("api/dossiers/v1/group")]
[ApiController]
public class GroupCommandController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    /// <summary>
    /// Any one of these four roles is enough, and with no class-level Authorize this is the only
    /// check.
    /// </summary>
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}, {IsIdpTenantAdmin.RoleName}, {IsGlobalAdmin.RoleName}")]
    [HttpPatch("AddToDossier")]
    public async ValueTask AddGroupToDossier(AssignGroupsToDossierCommand command)
    {
        await _sender.Send(command);
    }
}
