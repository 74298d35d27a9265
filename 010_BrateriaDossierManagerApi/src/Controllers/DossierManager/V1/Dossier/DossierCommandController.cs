/*
 * Accepts dossier creation and export requests and forwards each one to MediatR's ISender. The
 * class requires any one of three tenant roles, and a method-level Authorize adds a second rule
 * that must also pass, which is how CreateDossier leaves out handlers. The external create
 * endpoint maps its payload onto the internal CreateDossierCommand so one handler serves both
 * paths. Export work is split into request, lookup by GUID, prepare and external-workflow
 * endpoints, each sent as its own command or query.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.Dossier.Command;
using Brateria.DossierManager.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Command;
using Brateria.Dossiers.Contracts.V1.DossierExport.Dto;
using Brateria.Dossiers.Contracts.V1.DossierExport.Query;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.Dossier
{
    [Route("api/dossiermanager/v1/dossier")]
    [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator")]
    [ApiController]
    public class DossierCommandController(ISender sender) : ControllerBase
    {
        private readonly ISender _sender = sender;

        /// <summary>
        /// Creates a new dossier in the tenant
        /// </summary>
        /// <param name="command">Represents the command of creating a Dossier</param>
        [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator")]
        [HttpPost]
        public async ValueTask<CreateDossierResponseDto?> CreateDossier(CreateDossierCommand command)
        {
            var response = await _sender.Send(command);
            return response;
        }

        [Authorize(AuthenticationSchemes = "ExternalSystem", Roles = "IsTenantAdministrator, IsTenantCoordinator")]
        [HttpPost("external")]
        public async ValueTask<ExternalSystemCreateDossierResponseDto> CreateDossierExternal(ExternalSystemCreateDossierCommand command)
        {
            // Six fields are copied so the external call runs the same create handler as
            // CreateDossier; only the new DossierId is returned to the caller.
            var request = new CreateDossierCommand()
            {
                Dossier = new CreateDossierRequestDto()
                {
                    ApplicantName = command.Dossier.ApplicantName,
                    Deadline = command.Dossier.Deadline,
                    DossierName = command.Dossier.DossierName,
                    WorkflowId = command.Dossier.WorkflowId,
                    ExportWorkflowId = command.Dossier.ExportWorkflowId,
                    CaseId = command.Dossier.CaseId
                }
            };

            var response = await _sender.Send(request);
            return new ExternalSystemCreateDossierResponseDto()
            {
                DossierId = response!.DossierId
            };
        }

        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator")]
        [HttpPost("export")]
        public async ValueTask<RequestDossierExportResponseDto?> RequestExport([FromBody] RequestDossierExportCommand command)
        {
            var response = await _sender.Send(command);
            return response;
        }

        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator")]
        [HttpGet("export/{exportId:guid}")]
        public async ValueTask<ActionResult<GetDossierExportResponseDto>> GetExport([FromRoute] Guid exportId)
        {
            var response = await _sender.Send(new GetDossierExportQuery
            {
                ExportId = exportId
            });

            // A null lookup result becomes 404; otherwise the export DTO is returned with 200.
            return response is null ? NotFound() : Ok(response);
        }

        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator")]
        [HttpPost("export/prepare")]
        public async Task<IActionResult> PrepareExport([FromBody] PrepareExportCommand command)
        {
            // Whatever the prepare handler returns is sent back unchanged as the 200 body.
            var payload = await _sender.Send(command);
            return Ok(payload);
        }

        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator")]
        [HttpPost("export/external")]
        public async Task<IActionResult> DossierExportExternal([FromBody] ExportToWorkflowCommand command)
        {
            // The handler's result is discarded, and on success the caller gets a new, default
            // ExportToWorkflowResponseDto with 200.
            await _sender.Send(command);
            var response = new ExportToWorkflowResponseDto();
            return Ok(response);
        }
    }
}
