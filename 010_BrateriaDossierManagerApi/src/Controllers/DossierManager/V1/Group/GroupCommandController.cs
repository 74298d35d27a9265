/*
 * Exposes group creation and deletion over HTTP by passing each bound command unchanged to
 * MediatR, whose registered handler does the work and supplies the response DTO.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.Group;

[Route("api/dossiermanager/v1/group")]
[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
[ApiController]
public class GroupCommandController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    [HttpPost]
    [ProducesResponseType(StatusCodes.Status201Created)]
    public async ValueTask<CreateGroupResponseDto> CreateGroup(CreateGroupCommand command)
    {
        return await _sender.Send(command);
    }
    
    
    /// <summary>
    /// This action shares the route with CreateGroup, and only the HTTP verb picks it.
    /// </summary>
    [HttpDelete]
    [ProducesResponseType(StatusCodes.Status200OK)]
    public async ValueTask<DeleteGroupResponseDto> DeleteGroup(DeleteGroupCommand command)
    {
        return await _sender.Send(command);
    }
}
