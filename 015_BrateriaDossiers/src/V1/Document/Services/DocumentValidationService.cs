/*
 * Sends a set of a dossier's documents to reprocessing for manual validation. ValidateAsync checks
 * the input and the signed-in user, loads the documents with their files, including removed ones,
 * and runs ValidateDocuments while the lock service holds locks on them. For each document,
 * ValidateDocuments resolves two file paths through MediatR queries and adds a document entry to a
 * request built by the factory. It then calls the reprocess service and gives each document that
 * got a process id that id, then publishes activities and saves. Last, it sends a recover command
 * for those documents that were in error.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Connectors.Enterprise.Services.Process;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Providers;
using Brateria.Core.Exceptions;
using Brateria.Dossiers.V1.Document.Features.ValidateDocument;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;
using Brateria.Files.Contracts.V1.File.Query;
using File = Brateria.Dossiers.Domain.Entities.File;

namespace Brateria.Dossiers.V1.Document.Services;

[ScopedLifetime]
internal sealed class DocumentValidationService(
    ISignedInUserProvider signedInUserProvider,
    IDossierRepository dossierRepository,
    IDocumentRepository documentRepository,
    ILogger<DocumentValidationService> logger,
    ISender sender,
    IProcessReProcessService reProcessService,
    IActivityService activityService,
    IValidateDocumentReprocessRequestDtoFactory factory,
    IDocumentLockService documentLockService)
    : IDocumentValidationService
{
    public async Task<ValidateDocumentsResponseDto> ValidateAsync(ValidateDocumentsRequestDto dto,
        CancellationToken cancellationToken)
    {
        // A null id list is rejected here, before the user or the repository is queried.
        if (dto.DocumentIds is null)
        {
            throw new RequiredPropertyIsNullException(nameof(dto.DocumentIds));
        }

        // A missing signed-in user throws, because the tenant id and lock owner come from it.
        var signedInUser = await signedInUserProvider.GetAsync() ??
                           throw new RequiredPropertyIsNullException("signedInUser");

        var documents =
            await documentRepository.GetDocumentsByIdsIncludingFilesIncludingRemoved(dto.DocumentIds, dto.DossierId, dto.OrderByFieldName, dto.OrderAscending);
        // A null or empty result throws and lists every requested id in the message.
        if (documents is null || documents.Count == 0)
        {
            throw new ValidationException("No documents found for the provided IDs. " +
                                          string.Join(", ", dto.DocumentIds));
        }

        // Acquire locks for all relevant documents before processing
        return await documentLockService.ExecuteWithDocumentLocksAsync(
            signedInUser,
            documents,
            lockedDocuments => ValidateDocuments(dto.DossierId, lockedDocuments, dto.GroupId, dto.SkipValidationWhenValid, signedInUser.Tenant.ExternalId,
                cancellationToken),
            cancellationToken);
    }

    /// <summary>
    /// Runs inside the lock callback, so every read and write below happens while the documents are
    /// locked.
    /// </summary>
    private async Task<ValidateDocumentsResponseDto> ValidateDocuments(int dossierId,
        ICollection<Domain.Entities.Document> documents, Guid? groupId, bool skipValidationWhenValid, Guid? externalTenantId, CancellationToken cancellationToken)
    {
        var dossier = await dossierRepository.GetByDossierId(dossierId);

        // One request is built per call, and each document entry is appended to its Documents list
        // in the loop.
        var dto = await factory.CreateRequestAsync(dossier, groupId, externalTenantId,
            skipValidationWhenValid);

        // The messages collected here are used only when every document is skipped.
        var requiredPropertyNullExceptions = new List<RequiredPropertyIsNullException>(); 
        
        // Pre-compute set of document IDs in the request for batch correction
        var documentIdsInRequest = documents.Select(document => document.Id).ToHashSet();
        var skippedDocumentCount = 0;
        
        foreach (var document in documents)
        {
            // First throws if a document has no ActiveProcessFile, which fails the whole batch
            // rather than skipping that document.
            var getActiveProcessFilePathQuery = new GetFilePathByExternalIdQuery()
            {
                ExternalId = document.Files.First(f => f.FileType == FileType.ActiveProcessFile).Id
            };

            // Only the metadata path is requested with ShouldExtract set.
            var getMetadataFilePathQuery = new GetFilePathByExternalIdQuery()
            {
                ExternalId = document.Files.First(f => f.FileType == FileType.ProcessMetadata).Id,
                ShouldExtract = true
            };

            var activeProcessFilePath =
                await sender.Send(getActiveProcessFilePathQuery, cancellationToken);
            var metadataFilePath = await sender.Send(getMetadataFilePathQuery, cancellationToken);

            if (activeProcessFilePath is null || metadataFilePath is null)
            {
                if (activeProcessFilePath is null)
                {
                    requiredPropertyNullExceptions.Add(new RequiredPropertyIsNullException(
                        nameof(activeProcessFilePath)));
                }

                if (metadataFilePath is null)
                {
                    requiredPropertyNullExceptions.Add(
                        new RequiredPropertyIsNullException(nameof(metadataFilePath)));
                }

                logger.LogWarning(
                    "Failed to retrieve file paths for document with ID:{DocumentId}. ActiveProcessFilePath: {ActiveProcessFilePath}, MetadataFilePath: {MetadataFilePath}",
                    document.Id, activeProcessFilePath, metadataFilePath);
                // A document missing either path is left out of the request, and the loop goes on
                // with the next one.
                skippedDocumentCount++;
                continue;
            }

            // If the parent document is NOT in this request batch, set to null
            var rootParentId = document.ParentDocumentId is not null &&
                               documentIdsInRequest.Contains(document.ParentDocumentId.Value)
                ? document.ParentDocumentId
                : null;

            // The parent link is kept only when the parent is also in this request; for example, B
            // with parent A gets A when both are sent, and null when A is not. If the Documents
            // list is null, no entry is added.
            dto.Documents?.Add(await factory.CreateDocumentAsync(document, activeProcessFilePath, metadataFilePath,
                rootParentId));
        }

        // The batch fails only when every document was skipped for missing file paths.
        if (skippedDocumentCount.Equals(documents.Count))
        {
            // For example, with 3 documents all skipped this throws, while 2 of 3 skipped goes on
            // with one; an empty collection also throws, because 0 equals 0.
            throw new RequiredPropertyIsNullException(
                $"Failed to retrieve necessary file paths for all documents. {string.Join(", ", requiredPropertyNullExceptions.Select(e => e.Message))}");
        }

        var result = await reProcessService.CreateProcessReProcess(dto, skipValidationWhenValid);

        if (result is null)
        {
            throw new ValidationException("Failed to create process reprocess.");
        }

        // When no document got a non-null process id, the skip-when-valid flag returns the
        // response without changing any document, and otherwise this throws.
        if (result.DocumentProcessIds is null ||
            !result.DocumentProcessIds.Values.Any(processId => processId is not null))
        {
            if (skipValidationWhenValid)
            {
                return factory.CreateResponse(result);
            }

            throw new ValidationException("Failed to create process reprocess for any document.");
        }

        // The update does not change IsInError, so the error filter below still sees each
        // document's state from before the reprocess.
        await UpdateDocuments(documents, result);

        if (result.DocumentProcessIds is not null)
        {
            // Only documents that were in error and got a non-null process id are recovered; the
            // list may be empty.
            var faultyDocumentIds = documents
                .Where(d => d.IsInError && result.DocumentProcessIds.TryGetValue(d.Id, out var processId) && processId is not null).Select(d => d.Id)
                .ToList();
            
            await RecoverFaultyDocuments(dossierId, faultyDocumentIds, cancellationToken);
        }

        return factory.CreateResponse(result);
    }

    /// <summary>
    /// Sending command since the handlers are much more complex than responsibility of the service.
    /// </summary>
    private async Task RecoverFaultyDocuments(int dossierId, List<Guid> documentIds, CancellationToken cancellationToken)
    {
        var command = new RecoverFaultyDocumentsCommand
        {
            RequestData = new RecoverFaultyDocumentsRequestDto
            {
                DossierId = dossierId, DocumentIds = documentIds
            }
        };
        // The command goes through MediatR, so its handler does the recovery.
        await sender.Send(command, cancellationToken);
    }

    private async Task UpdateDocuments(ICollection<Domain.Entities.Document> documents,
        CreateProcessReprocessBulkResponseDto result)
    {
        // Documents that are missing from the result or mapped to a null id are neither updated,
        // published nor saved.
        var processedDocuments = documents
            .Where(document => result.DocumentProcessIds is not null &&
                               result.DocumentProcessIds.TryGetValue(document.Id, out var processId) &&
                               processId is not null)
            .ToList();

        foreach (var document in processedDocuments)
        {
            await UpdateDocument(result, document);
        }

        // Activities are published before the documents are saved, so a failed save comes after
        // the activities were sent.
        await PublishActivities(processedDocuments);

        await documentRepository.UpdateDocumentsAsync(processedDocuments);
    }

    private Task UpdateDocument(CreateProcessReprocessBulkResponseDto result,
        Domain.Entities.Document document)
    {
        // Returns without changes when the result has no entry for this document.
        if (result.DocumentProcessIds is null ||
            !result.DocumentProcessIds.TryGetValue(document.Id, out var processId))
        {
            return Task.CompletedTask;
        }

        document.ProcessId = processId;
        // Every updated document gets the same manual validation URL from the result.
        document.ManualValidationUrl = result.ManualValidationUrl;
        var metadataFile = document.Files.FirstOrDefault(f => f.FileType == FileType.ProcessMetadata);

        if (metadataFile != null)
        {
            metadataFile.LastAccessedDate = DateTime.UtcNow;
            // The metadata file is marked as accessed now and not compressed, in line with its
            // path having been requested with ShouldExtract.
            metadataFile.IsCompressed = false;
        }

        logger.LogInformation(
            "[DossierId={DossierId}] Successfully prepared document for validation with id: {DocumentId}.",
            document.DossierId, document.DocumentId);
        return Task.CompletedTask;
    }

    private async Task PublishActivities(IEnumerable<Domain.Entities.Document> documents)
    {
        var activities = documents
            .Select(doc =>
            {
                var activity = new DocumentActivity
                {
                    DossierId = doc.Dossier.Id,
                    DocumentId = doc.Id,
                    TimeStamp = DateTime.Now,
                    Type = DocumentActivityType.ManualValidationReady
                };
                // ProcessId is not null here, because only documents filtered on a non-null
                // process id reach this method after UpdateDocument set it.
                var payload = new ManualValidationReadyPayload(doc.ProcessId!.Value);
                return (Activity: activity, Payload: payload);
            })
            .ToList();

        // All activities for the batch are published in one call.
        await activityService.PublishActivities(activities);
    }
}
