/*
 * Accepts workflow create, update and delete requests as JSON bodies and forwards each command
 * unchanged to MediatR, returning the handler's response DTO. It shares its base route with the
 * workflow query controller. The two are told apart by HTTP verb, so a POST or DELETE lands here
 * and a GET lands there.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.DossierManager.Api.Controllers.Settings.V1.Workflow;

/// <summary>
/// Only global or IdP-tenant administrators reach these actions, which is a narrower set than the
/// roles allowed to read workflows.
/// </summary>
[Route("api/settings/v1/workflow")]
[Authorize(Roles = "IsGlobalAdmin, IsIdpTenantAdmin")]
[ApiController]
public class WorkflowCommandController : ControllerBase
{
    private readonly ISender _sender;

    public WorkflowCommandController(ISender sender)
    {
        _sender = sender;
    }

    [HttpPost("anonymize")]
    public async ValueTask<CreateAnonymizeWorkflowResponseDto> CreateAnonymizeWorkflow(
        [FromBody] CreateAnonymizeWorkflowCommand command) => await _sender.Send(command);

    [HttpPost("unpackdocuments")]
    public async ValueTask<CreateOrUpdateUnpackDocumentsWorkflowResponseDto> CreateOrUpdateUnpackDocumentsWorkflow([FromBody] CreateOrUpdateUnpackDocumentsWorkflowCommand command) =>
        await _sender.Send(command);

    [HttpPost("exportdossier")]
    public async ValueTask<CreateExportWorkflowResponseDto> CreateOrUpdateExportWorkflow([FromBody] CreateExportWorkflowCommand command) => await _sender.Send(command);

    /// <summary>
    /// DELETE carries its command in the body, so clients must send a JSON payload rather than
    /// route or query values.
    /// </summary>
    [HttpDelete("anonymize")]
    public async ValueTask<DeleteAnonymizeWorkflowResponseDto> DeleteAnonymizeDocumentsWorkflow(
        [FromBody] DeleteAnonymizeWorkflowCommand command) => await _sender.Send(command);

    [HttpDelete("export")]
    public async ValueTask<DeleteExportWorkflowResponseDto> DeleteExportDocumentsWorkflow(
        [FromBody] DeleteExportWorkflowCommand command) => await _sender.Send(command);
}
