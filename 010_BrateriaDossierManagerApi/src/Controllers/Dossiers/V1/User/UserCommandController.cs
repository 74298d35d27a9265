/*
 * Exposes one POST that creates a dossier user by sending the bound command through ISender and
 * returning the handler's response DTO.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.User.Command;
using Brateria.Dossiers.Contracts.V1.User.Dto;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.User;

/// <summary>
/// Only the internal-use role may call this controller, so tenant roles can't create users here.
/// </summary>
[Route("api/dossiers/v1/user")]
[Authorize(Roles = $"{DossierManagerRole.IsInternalUseOnly}")]
[ApiController]
public class UserCommandController : ControllerBase
{
    private readonly ISender _sender;

    public UserCommandController(ISender sender)
    {
        _sender = sender;
    }

    [HttpPost]
    public async ValueTask<CreateUserResponseDto> CreateUser(CreateUserCommand command)
    {
        return await _sender.Send(command);
    }
}
