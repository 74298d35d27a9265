/*
 * Creates an IdP tenant by forwarding the command, bound from the request body, to MediatR.
 * Nothing is returned to the caller.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Users.Contracts.V1.IdPTenant.Command;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.IdPTenant;

[Route("api/users/v1/idPTenant")]
[Authorize(Roles = "IsGlobalAdmin")]
[ApiController]
public class IdPTenantCommandController : ControllerBase
{
    private readonly ISender _sender;


    public IdPTenantCommandController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// This repeats the class-level role, so the action stays limited to global administrators.
    /// </summary>
    [Authorize(Roles = "IsGlobalAdmin")]
    [HttpPost]
    public async ValueTask Post(CreateIdPTenantCommand command)
    {
        await _sender.Send(command);
    }
}
