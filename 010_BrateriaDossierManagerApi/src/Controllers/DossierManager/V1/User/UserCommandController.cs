/*
 * Exposes user creation over HTTP by passing the bound command to MediatR and returning the
 * CreateUserResponseDto its handler builds.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.User;

[Route("api/dossiermanager/v1/user")]
[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
[ApiController]
public class UserCommandController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpPost]
    [ProducesResponseType(StatusCodes.Status201Created)]
    public async ValueTask<CreateUserResponseDto> CreateUser(CreateUserCommand command)
    {
        // Nothing here catches exceptions, so a handler failure leaves the action as thrown.
        return await _sender.Send(command);
    }
    
}
