/*
 * Lists the groups of a virtual tenant. It binds GetAllGroupsFromVirtualTenantQuery from the query
 * string and returns the MediatR handler's result.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.Group.Query;
using Brateria.Users.Providers;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.Group;

/// <summary>
/// Shares the api/users/v1/user base route with the group command and user query controllers.
/// Action templates and verbs across the three must therefore stay distinct to avoid ambiguous
/// route matches.
/// </summary>
[Route("api/users/v1/user")]
[ApiController]
public class GroupQueryController : ControllerBase
{
    private readonly ISender _sender;
    private readonly ISignedInUserProvider _userProvider;

    public GroupQueryController(ISender sender, ISignedInUserProvider userProvider)
    {
        _sender = sender;
        _userProvider = userProvider;
    }

    [Authorize(Roles = "IsTenantAdministrator, IsIdpTenantAdmin, IsGlobalAdmin, IsTenantCoordinator")]
    [HttpGet("GetByVirtualTenantId")]
    public async ValueTask<IEnumerable<GetGroupResponseDto>> GetAllGroupsForTenant([FromQuery] GetAllGroupsFromVirtualTenantQuery query) =>
        await _sender.Send(query);
}
