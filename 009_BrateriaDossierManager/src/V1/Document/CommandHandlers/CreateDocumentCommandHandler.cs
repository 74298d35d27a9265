/*
 * Takes an uploaded document through registration, storage and unpacking. Input is validated, then
 * the file is hashed with SHA-256 and the document is registered on the dossiers side. The file is
 * stored under the id that registration returns, and the saved document is read back. The handler
 * then resolves the stored file path and the workflow settings and sends an unpack/OCR command.
 * Each step needs ids produced by the step before it, so the order cannot change. If unpacking
 * fails, the document is marked Failed and the error is rethrown; on success only the new document
 * id is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.DossierManager.Abstractions;
using Brateria.DossierManager.Contracts.V1.Document.Command;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Contracts.V1.Document.Query;
using Brateria.Dossiers.Contracts.V1.File.Enums;
using Brateria.Files.Contracts.V1.File.Command;
using Brateria.Files.Contracts.V1.File.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;

namespace Brateria.DossierManager.V1.Document.CommandHandlers;

internal sealed class CreateDocumentCommandHandler : IRequestHandler<CreateDocumentCommand, CreateDocumentResponseDto>
{
    private readonly ISender _sender;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IFileService _fileService;
    private readonly ILogger<CreateDocumentCommandHandler> _logger;

    public CreateDocumentCommandHandler(ISender sender, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, ILogger<CreateDocumentCommandHandler> logger, IFileService fileService)
    {
        _sender = sender;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _logger = logger;
        _fileService = fileService;
    }

    public async Task<CreateDocumentResponseDto> Handle(CreateDocumentCommand command, CancellationToken cancellationToken)
    {
        if (command.Document == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Document));
        }

        if (command.Document.FormFile == null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Document.FormFile));
        }

        // The hash is computed before anything is persisted so it can travel with the registration
        // request as DocumentHash. It reads from a fresh stream opened on the upload, which is
        // sent again to file storage below.
        var hash = await HashProvider.ProvideSha256HashAsync(command.Document.FormFile.OpenReadStream(), cancellationToken);

        // The fully qualified name is needed because the command handled here is also called
        // CreateDocumentCommand, in the DossierManager contracts namespace.
        var dossierCreateDocumentCommand = new Dossiers.Contracts.V1.Document.Command.CreateDocumentCommand
        {
            Document = new Dossiers.Contracts.V1.Document.Dto.CreateDocumentRequestDto
            {
                SubsetId = command.Document.SubsetId,
                DossierId = command.Document.DossierId,
                FileName = command.Document.FormFile?.FileName,
                DocumentHash = hash,
                MetadataFields = command.Document.MetadataFields
            }
        };

        // The result supplies OriginalFileId for file storage, DocumentId for the path lookup and
        // state updates, and DossierDocumentId for unpacking.
        var documentResult = await _sender.Send(dossierCreateDocumentCommand, cancellationToken);

        //Create the file
        await _sender.Send(new CreateOrUpdateFileCommand()
        {
            File = new CreateOrUpdateFileRequestDto
            {
                DossierId = command.Document.DossierId,
                FormFile = command.Document.FormFile,
                FileExternalId = documentResult.OriginalFileId,
            }
        }, cancellationToken);

        // get saved file of inserted/updated document
        var document = await _sender.Send(new GetDocumentByIdQuery { DocumentId = documentResult.DocumentId }, cancellationToken);
        // The document is read back so that unpacking uses the stored FileName and MetadataFields
        // rather than the values in the request.
        if (document == null)
        {
            throw new RequiredPropertyIsNullException(nameof(document));
        }

        // DocumentId is nullable here, and .Value throws InvalidOperationException if registration
        // returned no id.
        var filePath = await _fileService.GetFilePath(FileType.OriginalFile, documentResult.DocumentId.Value);

        var workflowSettings = await _sender.Send(new GetUnpackDocumentsWorkflowQuery(), cancellationToken);
        var claims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // The claims supply ExternalTenantId for unpacking. This check comes after registration
        // and storage, so throwing here leaves the document and its file in place.
        if (claims == null)
        {
            throw new UnauthorizedAccessException("UserCustomClaims");
        }

        //Unpack and OCR the file
        var unpackDocumentCommand = new UnpackDocumentCommand
        {
            Document = new UnpackDocumentRequestDto
            {
                AccountId = workflowSettings.AccountId,
                WorkflowId = workflowSettings.WorkflowId,
                ProjectId = workflowSettings.ProjectId,
                FilePath = filePath,
                OriginalFileName = document.FileName,
                ExternalTenantId = claims.VirtualTenantId,
                DossierId = command.Document.DossierId,
                DocumentId = documentResult.DocumentId,
                DossierDocumentId = documentResult.DossierDocumentId,
                SubsetId = command.Document.SubsetId,
                MetadataFields = document.MetadataFields
            },
        };

        // On any failure the document state is set to Failed with the exception message as the
        // system note. The bare throw then rethrows the original exception with its stack, and the
        // created records remain.
        try
        {
            await _sender.Send(unpackDocumentCommand, cancellationToken);
        }
        catch (Exception e)
        {
            await _sender.Send(new Dossiers.Contracts.V1.Document.Command.UpdateDocumentStateCommand
            {
                Document = new Dossiers.Contracts.V1.Document.Dto.UpdateDocumentStateRequestDto
                {
                    DocumentId = documentResult.DocumentId,
                    State = DocumentState.Failed,
                    SystemNote = e.Message
                }
            }, cancellationToken);
            throw;
        }

        var response = new CreateDocumentResponseDto
        {
            DocumentId = documentResult.DocumentId
        };

        _logger.LogInformation("[DossierId={DossierId}] Succesfully created document with id: {DocumentId}.", command.Document.DossierId, response.DocumentId);

        return response;
    }
}
