/*
 * Receives document write requests over HTTP and hands each one to MediatR's ISender, which routes
 * it to the handler registered for that request type. There is no class-level authorization, so
 * each action sets its own rule: user endpoints require tenant roles, the two external endpoints
 * also require the ExternalSystem authentication scheme, and the file and child endpoints are
 * AllowAnonymous and carry AuthorizeApiKey instead. The external create endpoint rebuilds its
 * input as the internal CreateDocumentCommand so both paths share one handler. The using aliases
 * make the create names resolve to the DossierManager contracts whatever the other imported
 * namespaces contain.
 */
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.DossierManager.Api.Attributes;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using CreateDocumentCommand = Brateria.DossierManager.Contracts.V1.Document.Command.CreateDocumentCommand;
using CreateDocumentResponseDto = Brateria.DossierManager.Contracts.V1.Document.Dto.CreateDocumentResponseDto;
using CreateDocumentRequestDto = Brateria.DossierManager.Contracts.V1.Document.Dto.CreateDocumentRequestDto;
using CreateChildDocumentCommand = Brateria.DossierManager.Contracts.V1.Document.Command.CreateChildDocumentCommand;

namespace Brateria.DossierManager.Api.Controllers.DossierManager.V1.Document
{
    [Route("api/dossiermanager/v1/document")]
    [ApiController]
    public class DocumentCommandController(ISender sender) : ControllerBase
    {
        private readonly ISender _sender = sender;

        /// <summary>
        /// Adds a new document in the application
        /// </summary>
        /// <param name="command">Represents the command of creating a document</param>
        [HttpPost]
        [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator")]
        [RequestSizeLimit(2147483648)]
        [RequestFormLimits(MultipartBodyLengthLimit = 2147483648)]
        [ProducesResponseType(201)]
        public async ValueTask<CreateDocumentResponseDto?> CreateDocument([FromForm] CreateDocumentCommand command)
        {
            // Metadata sent through this user-facing endpoint is discarded before dispatch, so
            // only ExternalSystemCreateDocument forwards MetadataFields to the handler; the null
            // check covers a form post that binds no Document.
            if (command.Document is not null) command.Document.MetadataFields = null;
            var response = await _sender.Send(command);
            return response;
        }

        [HttpPost("external")]
        [Authorize(AuthenticationSchemes = "ExternalSystem", Roles = "IsTenantAdministrator, IsTenantCoordinator")]
        [RequestSizeLimit(2147483648)]
        [RequestFormLimits(MultipartBodyLengthLimit = 2147483648)]
        [ProducesResponseType(201)]
        public async ValueTask<ExternalSystemCreateDocumentResponseDto> ExternalSystemCreateDocument([FromForm] ExternalSystemCreateDocumentCommand command)
        {
            // Copies the four external fields, including MetadataFields, into the internal command
            // so the same create handler serves both endpoints; any other property of the internal
            // DTO keeps its default.
            var request = new CreateDocumentCommand()
            {
                Document = new CreateDocumentRequestDto()
                {
                    DossierId = command.Document.DossierId,
                    FormFile = command.Document.FormFile,
                    SubsetId = command.Document.SubsetId,
                    MetadataFields = command.Document.MetadataFields
                }

            };
            var response = await _sender.Send(request);
            // Only DocumentId and Message reach the external caller; any other data in the
            // internal response is dropped.
            return new ExternalSystemCreateDocumentResponseDto()
            {
                DocumentId = response.DocumentId,
                Message = response.Message
            };
        }

        /// <summary>
        /// Deletes a document from the tenant
        /// </summary>
        /// <param name="command">Represents the command of deleting a document</param>
        [HttpDelete("Delete")]
        [Authorize(Roles = "IsTenantAdministrator, IsTenantCoordinator")]
        [ProducesResponseType(204)]
        public async ValueTask<DeleteDocumentsResponseDto?> DeleteDocument(DeleteDocumentsCommand command)
        {
            var response = await _sender.Send(command);
            return response;
        }

        /// <summary>
        /// Trigger the anonymisation process at the source of the document
        /// </summary>
        /// <param name="command">Represents the command of anonymizing a document</param>
        [HttpPost("Anonymize")]
        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator")]
        [ProducesResponseType(201)]
        public async ValueTask<AnonymizeDocumentResponseDto?> AnonymizeDocument(AnonymizeDocumentCommand command)
        {
            var response = await _sender.Send(command);
            return response;
        }

        /// <summary>
        /// Validate a document and mark it as valid or invalid based on the job outcome.
        /// </summary>
        /// <param name="command">Represents the command of validating a document.</param>
        [HttpPost("Validate")]
        [Authorize(Roles = "IsTenantAdministrator, IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsReadOnly")]
        [ProducesResponseType(201)]
        public async ValueTask<ValidateDocumentsResponseDto?> ValidateDocument(ValidateDocumentsCommand command)
        {
            var response = await _sender.Send(command);
            return response;
        }

        [HttpPost("ReValidate")]
        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsReadOnly")]
        [ProducesResponseType(201)]
        public async ValueTask<ReValidateDocumentsResponseDto?> ReValidateDocument(ReValidateDocumentsQuery query)
        {
            var response = await _sender.Send(query);
            return response;
        }

        [HttpPost("RedirectToValidationFailed")]
        [Authorize(Roles = "IsTenantAdministrator, IsTenantHandler, IsTenantCoordinator, IsReadOnly")]
        [ProducesResponseType(201)]
        public async ValueTask<RedirectToValidationFailedResponseDto?> RedirectToValidationFailed(RedirectToValidationFailedCommand command)
        {
            var response = await _sender.Send(command);
            return response;
        }

        /// <summary>
        /// Creates a document file.
        /// </summary>
        /// <remarks>
        /// This endpoint accepts multipart/form-data and has a request size limit of 2147483648 bytes with RequestFormLimits
        /// configured for 2147483648 multipart body length.
        /// </remarks>
        /// <param name="command">The command containing the form data for file creation. Expected to bind from form body.</param>
        [ProducesResponseType(201)]
        [HttpPost("file")]
        [RequestSizeLimit(2147483648)]
        [RequestFormLimits(MultipartBodyLengthLimit = 2147483648)]
        [AllowAnonymous]
        [AuthorizeApiKey]
        public async ValueTask<IActionResult> CreateOrUpdateDocumentFile([FromForm] CreateOrUpdateDocumentFileCommand command)
        {
            // Whatever the handler returns is discarded: the caller gets an empty 200 once Send
            // completes, while an exception thrown by the handler propagates instead.
            await _sender.Send(command);
            return Ok();
        }

        [HttpPost("Child")]
        [ProducesResponseType(201)]
        [RequestSizeLimit(2147483648)]
        [RequestFormLimits(MultipartBodyLengthLimit = 2147483648)]
        [AllowAnonymous]
        [AuthorizeApiKey]
        public async ValueTask<IActionResult> CreateChildDocument([FromForm] CreateChildDocumentCommand command)
        {
            // Unlike the file endpoint, the handler's response is serialized as the body of the
            // 200 reply.
            var response = await _sender.Send(command);
            return Ok(response);
        }
    }
}
