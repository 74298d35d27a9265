/*
 * Handles a MediatR command that sends a stored document to an external anonymization process. It
 * checks the request against the stored document, moves the document to Queued and saves it, then
 * resolves file paths through further MediatR queries, creates the process and saves the returned
 * ProcessId. A failure inside the main block moves the document to Error with the exception
 * message, saves it again and rethrows. An Anonymized activity is published only on success.
 */
using Microsoft.Extensions.Logging;
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Connectors.Enterprise.Models;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Providers;
using Brateria.Files.Contracts.V1.File.Query;
using Brateria.Users.Contracts.V1.IdPTenant.Query;

namespace Brateria.Dossiers.V1.Document.Features.AnonymizeDocument;

internal sealed class AnonymizeDocumentCommandHandler(
    ISender sender,
    ISignedInUserProvider signedInUserProvider,
    IDocumentRepository documentRepository,
    IProcessService processService,
    IActivityService activityService,
    ILogger<AnonymizeDocumentCommandHandler> logger,
    IDocumentStateService documentStateService) : IRequestHandler<AnonymizeDocumentCommand, AnonymizeDocumentResponseDto>
{
    public async Task<AnonymizeDocumentResponseDto> Handle(
        AnonymizeDocumentCommand request,
        CancellationToken cancellationToken)
    {
        // The property pattern requires Document, DocumentId and DossierId to be non-null; the
        // ternary names the first missing one, so a set Document with a null DocumentId reports
        // DocumentId.
        if (request.Document is not { DocumentId: not null, DossierId: not null })
        {
            throw new RequiredPropertyIsNullException(request.Document is null ? nameof(request.Document) : request.Document.DocumentId is null ? nameof(request.Document.DocumentId) : nameof(request.Document.DossierId));
        }

        var user = await signedInUserProvider.GetAsync();
        var document = await documentRepository.GetDocumentIncludingDossierAndFiles(request.Document.DocumentId.Value);
        if (document is null)
        {
            throw new ValidationException("Document does not exist.");
        }

        // The dossier check compares the stored document with the request; a mismatch is logged
        // and rejected before the document is queued, so it leaves the document as it was.
        if (document.DossierId != request.Document.DossierId)
        {
            logger.LogWarning("DossierId of document is not the same as the dossierId in the request, DocumentDossierId: {DocumentDossierId}, DossierIdRequest: {RequestDossierId}", document.DossierId, request.Document.DossierId);
            throw new ValidationException("Dossier id is not correct");
        }

        // Queued is saved before the tenant query and file lookups; the error handling below
        // covers only the steps inside the try block.
        await documentStateService.TransitionToState(document, DocumentState.Queued);

        await documentRepository.UpdateDocumentAsync(document);

        var idpTenantResponse = await sender.Send(new GetIdPIdQuery(), cancellationToken);

        AnonymizeDocumentResponseDto? response = null;
        try
        {
            // ShouldExtract is set only on the metadata query; both queries carry a File Id as
            // ExternalId.
            var getFilePath = new GetFilePathByExternalIdQuery();
            var getMetadataFilePath = new GetFilePathByExternalIdQuery
            {
                ShouldExtract = true
            };

            // If both exist, the first ActiveProcessFile is used over the OriginalFile; with
            // neither, the ValidationException is caught below and the document is set to Error.
            if (document.Files.Exists(f => f.FileType == FileType.ActiveProcessFile))
            {
                getFilePath.ExternalId = document.Files.First(f => f.FileType == FileType.ActiveProcessFile).Id;
            }
            else if (document.Files.Exists(f => f.FileType == FileType.OriginalFile))
            {
                getFilePath.ExternalId = document.Files.First(f => f.FileType == FileType.OriginalFile).Id;
            }
            else
            {
                throw new ValidationException("No processable file on document.");
            }

            // The metadata file is optional; without one, MetaDataPath stays null.
            var metadataFile = document.Files.FirstOrDefault(f => f.FileType == FileType.ProcessMetadata);

            var filePath = await sender.Send(getFilePath, cancellationToken);

            string? metadataFilePath = null;
            if (metadataFile != null)
            {
                getMetadataFilePath.ExternalId = metadataFile.Id;
                metadataFilePath = await sender.Send(getMetadataFilePath, cancellationToken);
            }

            // DocumentTags joins tags with "|", so tags A and B give "A|B" and no tags give an
            // empty string; DocumentId and DossierId come from the request, whose DossierId was
            // checked against the stored one.
            var anonymizeCommandRequest = new Brateria.Connectors.Enterprise.Models.AnonymizeDocumentRequestDto
            {
                WorkflowId = document.Dossier.WorkflowId,
                AccountId = document.Dossier.AccountId,
                ProjectId = document.Dossier.ProjectId,
                DocumentId = request.Document.DocumentId,
                DossierId = request.Document.DossierId,
                FilePath = filePath,
                OriginalFileName = document.FileName,
                ExternalTenantId = user.Tenant.ExternalId,
                IdentityProviderId = idpTenantResponse.Id,
                DocumentTags = document.Tags.Any() ? string.Join("|", document.Tags) : "",
                DossierDocumentId = document.DocumentId,
                MetaDataPath = metadataFilePath,
                MetadataFields = document.MetadataFields
            };

            var processId = await processService.CreateProcess(anonymizeCommandRequest);

            // A null result from CreateProcess leaves ProcessId null without raising an error.
            document.ProcessId = processId?.ProcessId;

            // The metadata file's LastAccessedDate and IsCompressed are changed here and saved
            // with the document by the next call.
            if (metadataFile != null)
            {
                metadataFile.LastAccessedDate = DateTime.UtcNow;
                metadataFile.IsCompressed = false;
            }

            await documentRepository.UpdateDocumentAsync(document);

            response = new AnonymizeDocumentResponseDto
            {
                ProcessId = document.ProcessId
            };

            logger.LogInformation("[DossierId={DossierId}] Succesfully enqueued document for anonymizing with id: {DocumentId}. ProcessId: {ProcessId}", request.Document.DossierId, request.Document.DocumentId, document.ProcessId);
        }
        catch (Exception ex)
        {
            // SetErrorState runs before the save so that Error and SystemNote are persisted;
            // throw; keeps the original stack trace, and no activity is published.
            await SetErrorState(document, ex);

            await documentRepository.UpdateDocumentAsync(document);

            throw;
        }

        await PublishActivity(document);

        // response is always set when this line is reached, because the try block either assigns
        // it or rethrows; the fallback builds the same DTO.
        return response ?? new AnonymizeDocumentResponseDto
        {
            ProcessId = document.ProcessId
        };
    }

    /// <summary>
    /// Publishes an Anonymized activity carrying the ProcessId, which may be null.
    /// </summary>
    private async Task PublishActivity(Domain.Entities.Document document)
    {
        var activity = new DocumentActivity
        {
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.Anonymized
        };

        var payload = new AnonymizedPayload(document.ProcessId);

        await activityService.PublishActivity(activity, payload);
    }

    /// <summary>
    /// Changes the entity only in memory and logs; the caller saves it.
    /// </summary>
    private async Task SetErrorState(Domain.Entities.Document document, Exception ex)
    {
        await documentStateService.TransitionToState(document, DocumentState.Error);
        document.SystemNote = ex.Message;

        logger.LogError("Anonymize document has failed for document: {DocumentId}. {Ex}", document.Id, ex);
    }
}
