/*
 * Serves read access to anonymize, unpack-documents and export workflow settings. Each GET binds
 * its query object from the query string and returns the MediatR handler's result unchanged.
 * Unpack-documents yields a single DTO, while the other two yield collections.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;

namespace Brateria.DossierManager.Api.Controllers.Settings.V1.Workflow;

/// <summary>
/// Read access is open to tenant roles and read-only users, as well as to the administrators
/// allowed to change workflows.
/// </summary>
[Route("api/settings/v1/workflow")]
[Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsGlobalAdmin, IsIdpTenantAdmin, IsReadOnly")]
[ApiController]
public class WorkflowQueryController : ControllerBase
{
    private readonly ISender _sender;

    public WorkflowQueryController(ISender sender)
    {
        _sender = sender;
    }

    [HttpGet("anonymize")]
    public async ValueTask<IEnumerable<GetAnonymizeWorkflowResponseDto>> GetAnonymizeWorkflows(
        [FromQuery] GetAnonymizeWorkflowsQuery query) => await _sender.Send(query);

    [HttpGet("unpackdocuments")]
    public async Task<GetUnpackDocumentsWorkflowResponseDto> GetUnpackDocumentsWorkflow(
        [FromQuery] GetUnpackDocumentsWorkflowQuery query) => await _sender.Send(query);

    [HttpGet("exportdossier")]
    public async Task<IEnumerable<GetExportWorkflowResponseDto>> GetExportWorkflows(
        [FromQuery] GetExportWorkflowsQuery query) => await _sender.Send(query);
}
