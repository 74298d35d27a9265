/*
 * Serves one read endpoint that hands its bound query to MediatR and returns the handler's
 * GetAnonymizeWorkflowResponseDto unchanged.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.Settings.Query;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.Settings;

[Route("api/dossiermanager/v1/setting")]
[ApiController]
public class SettingsQueryController(ISender sender) : ControllerBase
{
    private readonly ISender _sender = sender;

    /// <summary>
    /// The class has no role attribute, so this list is the only role check, and membership in any
    /// one of the four roles grants access.
    /// </summary>
    [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsReadOnly")]
    [HttpGet("WorkflowAnomymize")]
    public async ValueTask<GetAnonymizeWorkflowResponseDto>
        CreateSystemFile(GetAnonymizeWorkflowByDossierIdQuery command)
    {
        GetAnonymizeWorkflowResponseDto response = await _sender.Send(command);

        return response;
    }
}
