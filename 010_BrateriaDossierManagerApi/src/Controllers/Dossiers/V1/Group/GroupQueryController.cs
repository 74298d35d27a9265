/*
 * Lists the groups linked to a dossier by sending the query to MediatR and returning the handler's
 * collection of group DTOs. It admits the same four roles as the group command controller, so
 * anyone allowed to assign groups can also read them.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Contracts.V1.Group.Query;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Group;

[Route("api/dossiers/v1/group")]
[ApiController]
public class GroupQueryController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}, {IsIdpTenantAdmin.RoleName}, {IsGlobalAdmin.RoleName}")]
    [HttpGet("GetAllForDossier")]
    public async ValueTask<IEnumerable<GetGroupResponseDto>> GetAllGroupsForDossier(GetAllGroupsForDossierQuery query)
    {
        var result = await _sender.Send(query);
        return result;
    }
}
