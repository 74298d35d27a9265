/*
 * Exposes the dossier write operations over HTTP under api/dossiers/v1/dossier. Each action takes
 * a command object bound from the request and sends it through MediatR. Actions with a result
 * return the handler's response DTO, and the ValueTask-only actions end with an empty success
 * response. The controller keeps no state beyond the sender, so the actions are independent and
 * need no call order, and the business rules live in the handlers.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Inventory.Command;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Dossiers.V1.Dossier;

/// <summary>
/// A user needs any one of the listed roles to pass this class-level check. A method-level
/// Authorize adds a second check that must also pass, so a user with only the handler role passes
/// here but is refused by an action limited to coordinator and administrator.
/// </summary>
[Route("api/dossiers/v1/dossier")]
[Authorize(Roles = $"{IsTenantHandler.RoleName}, {IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
[ApiController]
public class DossierCommandController(ISender sender) : ControllerBase
{
    /// <summary>
    /// Send hands each request to the handler MediatR has registered for its type, and any
    /// exception from that handler propagates out of the action.
    /// </summary>
    private readonly ISender _sender = sender;

    /// <summary>
    /// Creating a dossier is narrowed to coordinators and administrators, and the handler's
    /// creation DTO is serialized as the response body.
    /// </summary>
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPost]
    public async ValueTask<CreateDossierResponseDto> CreateDossier(CreateDossierCommand command)
    {
        var result = await _sender.Send(command);
        return result;
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("AssignTo")]
    public async ValueTask AssignUserToDossier(AssignUsersToDossierCommand command)
    {
        await _sender.Send(command);
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("Name")]
    public async ValueTask UpdateDossierName(UpdateDossierNameCommand command)
    {
        await _sender.Send(command);
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("ApplicantName")]
    public async ValueTask UpdateApplicantName(UpdateApplicantNameCommand command)
    {
        await _sender.Send(command);
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("Deadline")]
    public async ValueTask UpdateDeadline(UpdateDeadlineCommand command)
    {
        await _sender.Send(command);
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("UserStatus")]
    public async ValueTask UpdateUserStatus(UpdateUserStatusCommand command)
    {
        await _sender.Send(command);
    }
    
    /// <summary>
    /// The command is read explicitly from the JSON body, and the handler's inventory DTO is
    /// returned to the caller.
    /// </summary>
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPost("Inventory")]
    public async ValueTask<CreateInventoryResponseDto> CreateInventoryOfSelection([FromBody] CreateInventoryCommand command)
    {
        var result = await _sender.Send(command);
        return result;
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("MarkRemoved")]
    public async ValueTask MarkDossierAsRemoved([FromBody] MarkAsRemovedCommand command)
    {
        await _sender.Send(command);
    }
    
    /// <summary>
    /// The request and response types come from the DossierManager contracts namespace rather than
    /// the imported Dossiers contracts, so they are spelled out in full.
    /// </summary>
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPost("Compare")]
    public async ValueTask<Brateria.DossierManager.Contracts.V1.Document.Dto.CompareDocumentsByDossierIdResponseDto> CompareDocuments(Brateria.DossierManager.Contracts.V1.Document.Command.CompareDocumentsByDossierIdCommand command)
    {
        var result = await _sender.Send(command);
        return result;
    }
    
    [Authorize(Roles = $"{IsTenantCoordinator.RoleName}, {IsTenantAdministrator.RoleName}")]
    [HttpPatch("saveConfig")]
    public async ValueTask SaveDossierInventoryConfig([FromBody] SaveInventoryConfigCommand command)
    {
        await _sender.Send(command);
    }
    
    /// <summary>
    /// With no Authorize of its own, only the class-level roles apply here, which makes this the
    /// one action in the controller that a user with only the handler role can reach.
    /// </summary>
    [HttpPatch("Deduplicate")]
    public async ValueTask UpdateDossierDeduplicate([FromBody] UpdateDossierDeduplicateCommand command)
    {
        await _sender.Send(command);
    }
}
