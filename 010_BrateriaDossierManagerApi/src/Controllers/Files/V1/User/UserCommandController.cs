/*
 * Exposes one POST that creates a user in the files area by passing the bound command to ISender
 * and returning the handler's DTO.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Files.Contracts.V1.User.Command;
using Brateria.Files.Contracts.V1.User.Dto;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Files.V1.User;

[Route("api/files/v1/user")]
[ApiController]
public class UserCommandController : ControllerBase
{
    private readonly ISender _sender;

    public UserCommandController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// The role is set on the action rather than the class, and only the internal-use role may call
    /// it.
    /// </summary>
    [HttpPost]
    [Authorize(Roles = DossierManagerRole.IsInternalUseOnly)]
    public async ValueTask<CreateUserResponseDto> CreateUser(CreateUserCommand command)
    {
        return await _sender.Send(command);
    }
}
