/*
 * Creates, updates and deletes dossier user status master data by forwarding each command to
 * ISender. Create and update return fixed status codes, while delete returns the handler's DTO.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;
using Brateria.Settings.Contracts.V1.Masterdata.Dto;
using Brateria.DossierManager.Api.Security;

namespace Brateria.DossierManager.Api.Controllers.Settings.V1.Masterdata.DossierUserStatus;

/// <summary>
/// Only the IsGlobalAdmin and IsIdpTenantAdmin roles may change statuses; the tenant roles get read
/// access in the query controller.
/// </summary>
[Route("api/settings/v1/masterdata/dossieruserstatus")]
[Authorize(Roles = $"{DossierManagerRole.IsGlobalAdmin}, {DossierManagerRole.IsIdpTenantAdmin}")]
[ApiController]
public class DossierUserStatusCommandController : ControllerBase
{
    private readonly ISender _sender;

    public DossierUserStatusCommandController(ISender sender)
    {
        _sender = sender;
    }

    [HttpPost]
    public async ValueTask<IResult> CreateDossierUserStatus(CreateDossierUserStatusCommand command)
    {
        await _sender.Send(command);
        // TypedResults.Created() with no arguments gives a 201 with no Location header and no
        // body.
        return TypedResults.Created();
    }

    [HttpPatch]
    public async ValueTask<IResult> UpdateDossierUserStatus(UpdateDossierUserStatusCommand command)
    {
        await _sender.Send(command);
        return TypedResults.Ok();
    }

    [HttpDelete]
    public async ValueTask<DeleteDossierUserStatusResponseDto>
        DeleteDossierUserStatus(
        DeleteDossierUserStatusCommand command)
    {
        // The explicit type argument selects the Send overload that returns
        // DeleteDossierUserStatusResponseDto.
        return await _sender
            .Send<DeleteDossierUserStatusResponseDto>(command);
    }
}
