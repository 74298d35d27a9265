using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.Document
{
    /// <summary>
    /// The class roles include IsReadOnly; an action with its own Authorize must also be passed, so
    /// GetDocumentActivities in practice admits only IsTenantAdministrator.
    /// </summary>
    [Route("api/dossiermanager/v1/document")]
    [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator, IsTenantHandler, IsReadOnly")]
    [ApiController]
    public class DocumentQueryController(ISender sender) : ControllerBase
    {
        private readonly ISender _sender = sender;

        /// <summary>
        /// Downloads a document file.
        /// </summary>
        /// <param name="query">Represents the query of downloading a document file.</param>
        [HttpGet("GetFile")]
        public async Task<IActionResult> GetDocumentFile(GetDocumentFileQuery query)
        {
            var response = await _sender.Send(query);
            // When the handler returns nothing, the caller gets a 200 with an empty body instead
            // of 404, so clients must check for an empty body.
            return response == null ? Ok() : File(response.FileContent, response.ContentType, response.FileName);
        }

        /// <summary>
        /// Downloads user manual document.
        /// </summary>
        /// <param name="query">Represents the query of downloading user manual file.</param>
        [HttpPost("manual")]
        public async Task<IActionResult> GetUserManualDocument(GetUserManualCommand query)
        {
            var response = await _sender.Send(query);

            // A null result gives 200 with no body, the same as GetDocumentFile.
            if (response == null)
                return Ok();

            if (response is not null)
            {
                var file = response;
                // The content type is always sent as PDF whatever the handler returns; FileName
                // comes from the response.
                return File(file.FileContent, "application/pdf", file.FileName);
            }

            // Both branches above return, so this line is reached only if neither condition holds.
            return BadRequest("Invalid data returned from the server.");
        }

        /// <summary>
        /// Downloads whats new document.
        /// </summary>
        /// <param name="query">Represents the query of downloading whats new file.</param>
        [HttpPost("whatsnew")]
        public async Task<IActionResult> GetWhatsNew(GetWhatsNewQuery query)
        {
            var response = await _sender.Send(query);
            return Ok(response);
        }

        /// <summary>
        /// Gets activities for a document.
        /// </summary>
        /// <param name="query">Represents the query of Get Activities for a document.</param>
        [HttpGet("activities")]
        [Authorize(Roles = "IsTenantAdministrator, IsGlobalAdmin")]
        [ProducesResponseType(200)]
        public async ValueTask<GetDocumentActivitiesResponseDto?> GetDocumentActivities(
            GetDocumentActivitiesQuery query)
        {
            var response = await _sender.Send(query);
            return response;
        }
    }
}
