/*
 * Retries documents that are stuck in processing or in error, one at a time, and reports per
 * document whether the retry succeeded. For each document the state service resets the state, the
 * document is saved, and then either the unpack step is re-sent through MediatR (when the document
 * is not yet unpacked) or, for a processing document whose state is New, anonymization is sent.
 * Successful state changes are gathered in a shared list during the loop and published as
 * Recovered activities only once the whole batch has been handled. User claims are read once when
 * the scoped service is built and decide whether a non-admin may touch processing documents.
 */
using MediatR;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Abstractions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Files.Contracts.V1.File.Query;
using Microsoft.Extensions.Logging;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using UnpackDocumentCommand = Brateria.Dossiers.Contracts.V1.Dossier.Command.UnpackDocumentCommand;

namespace Brateria.Dossiers.V1.Document.Services;

using Document = Brateria.Dossiers.Domain.Entities.Document;

/// <summary>
/// Provides functionality to recover faulty documents that have failed to reach their final processing state.
/// </summary>
[ScopedLifetime]
internal sealed class RecoverFaultyDocumentsService(
    ISender sender,
    ILogger<RecoverFaultyDocumentsService> logger,
    IDocumentRepository documentRepository,
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
    IDocumentStateService documentStateService,
    IActivityService activityService) : IRecoverFaultyDocumentsService
{
    /// <summary>
    /// Read once at construction, so every document in every call on this instance is checked
    /// against the same claims snapshot.
    /// </summary>
    private readonly UserCustomClaims _userCustomClaims = authenticatedCustomClaimsProvider.GetUserClaims();

    /// <summary>
    /// Documents are handled sequentially; a failure on one is turned into a failed result item and
    /// does not stop the rest.
    /// </summary>
    public async Task<RecoverFaultyDocumentsResult> RecoverAsync(
        ICollection<Document> documents,
        CancellationToken cancellationToken)
    {
        // Filled by RecoverDocument only after a recovery completes without throwing, so failed
        // attempts produce no activity.
        var changes = new List<(Document doc, DocumentState old, DocumentState current)>();
        var results = new List<RecoverFaultyDocumentResultItem>();

        foreach (var document in documents)
        {
            var result = await RecoverDocument(document, changes, cancellationToken);
            results.Add(result);
        }

        await PublishActivities(changes);

        return new RecoverFaultyDocumentsResult(results);
    }

    private async Task<RecoverFaultyDocumentResultItem> RecoverDocument(Document document,
        List<(Document doc, DocumentState old, DocumentState current)> changes, CancellationToken cancellationToken)
    {
        var documentState = await documentStateService.GetState(document);

        // Only global admins may recover a processing document whose current state is one of these
        // three; others get a failed result and a warning.
        DocumentState[] normalUserDisallowedProcessStates =
            [DocumentState.Validating, DocumentState.Saving, DocumentState.Finalizing];

        if (!_userCustomClaims.IsGlobalAdmin && document.IsProcessing &&
            normalUserDisallowedProcessStates.Contains(documentState))
        {
            logger.LogWarning("[DossierId={DossierId}] A user tried to recover a document from a processing state with id {DocumentId} with the wrong credentials.", document.DossierId, document.DocumentId);
            return CreateResult(document, false);
        }

        // Processing is checked before error, so a document flagged both ways follows the
        // processing path only.
        if (document.IsProcessing)
        {
            try
            {
                // The old state is recorded as the fixed value Processing rather than the state
                // read above.
                var oldState = DocumentState.Processing;
                await RecoverFromProcessing(document, cancellationToken);
                changes.Add((document, oldState, document.State));

                logger.LogInformation("[DossierId={DossierId}] Successfully recovered faulty document from processing state with Id: {DocumentId}", document.DossierId, document.Id);
                return CreateResult(document, true);
            }
            catch (Exception e)
            {
                // Any exception, including a missing original file or null file path, is logged
                // and reported as a failure instead of propagating.
                logger.LogError(e, "Error recovering document from processing state with Id: {DocumentId}", document.DocumentId);
                return CreateResult(document, false);
            }
        }

        // Same pattern as the processing branch, but the recorded old state is Error.
        if (document.IsInError)
        {
            try
            {
                var oldState = DocumentState.Error;
                await RecoverFromError(document, cancellationToken);
                changes.Add((document, oldState, document.State));

                logger.LogInformation("[DossierId={DossierId}] Successfully recovered faulty document from error state with Id: {DocumentId}", document.DossierId, document.Id);
                return CreateResult(document, true);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Error recovering document from error state with Id: {DocumentId}", document.DocumentId);
                return CreateResult(document, false);
            }
        }

        // A document that is neither processing nor in error is reported as not recovered without
        // any change.
        return CreateResult(document, false);
    }

    private async Task PublishActivities(IEnumerable<(Document doc, DocumentState old, DocumentState current)> changes)
    {
        // Materialises the changes once so the count check and projection work on the same items.
        var list = changes.ToList();
        if (list.Count == 0)
        {
            return;
        }

        var activities = list.Select(c =>
            {
                var activity = new DocumentActivity
                {
                    DossierId = c.doc.DossierId,
                    DocumentId = c.doc.Id,
                    TimeStamp = DateTime.UtcNow,
                    Type = DocumentActivityType.Recovered
                };

                // The payload pairs the recorded old state with the document's state as read after
                // recovery.
                var payload = new RecoveredPayload(c.old, c.current);

                return (activity, payload);
            })
            .ToList();

        await activityService.PublishActivities(activities);
    }

    /// <summary>
    /// The state reset and save happen before the unpack call, so if unpacking then fails the saved
    /// reset stays while the result is reported as failed.
    /// </summary>
    private async Task RecoverFromError(Document document, CancellationToken cancellationToken)
    {
        await documentStateService.RecoverDocument(document);

        // Clears the system note before saving, which the processing path does not do.
        document.SystemNote = string.Empty;
        await documentRepository.UpdateDocumentAsync(document);

        // Unpacked documents need only the state reset and save; others have the unpack workflow
        // re-sent.
        if (!document.IsUnpacked)
        {
            var workflow =
                await sender.Send(new GetUnpackDocumentsWorkflowQuery(), cancellationToken);

            // First throws InvalidOperationException when the document has no original file, which
            // the caller turns into a failed result.
            var file = document.Files.First(f => f.FileType == FileType.OriginalFile);

            var getFilePathQuery = new GetFilePathByExternalIdQuery
            {
                ExternalId = file.Id
            };

            var filePath = await sender.Send(getFilePathQuery, cancellationToken);

            // The original file must resolve to a path, otherwise the unpack request cannot be
            // built.
            if (filePath == null)
            {
                throw new RequiredPropertyIsNullException(nameof(filePath));
            }

            // The tenant id comes from the claims snapshot, while dossier and document ids come
            // from the document itself.
            var unpackDocumentRequestDto = new UnpackDocumentRequestDto
            {
                AccountId = workflow.AccountId,
                WorkflowId = workflow.WorkflowId,
                ProjectId = workflow.ProjectId,
                FilePath = filePath,
                OriginalFileName = document.FileName,
                ExternalTenantId = _userCustomClaims.VirtualTenantId,
                DossierId = document.DossierId,
                DocumentId = document.Id,
                DossierDocumentId = document.DocumentId,
                MetadataFields = document.MetadataFields
            };

            var command = new UnpackDocumentCommand
            {
                Document = unpackDocumentRequestDto
            };

            await sender.Send(command, cancellationToken);
        }
    }

    /// <summary>
    /// Saves the recovered state, then either re-sends unpacking or, for an unpacked document now
    /// in state New, sends anonymization.
    /// </summary>
    private async Task RecoverFromProcessing(Document document, CancellationToken cancellationToken)
    {
        await documentStateService.RecoverDocument(document);

        await documentRepository.UpdateDocumentAsync(document);

        // Not-yet-unpacked documents restart from unpacking and return without checking the state
        // again.
        if (!document.IsUnpacked)
        {
            var workflow =
                await sender.Send(new GetUnpackDocumentsWorkflowQuery(), cancellationToken);

            var file = document.Files.First(f => f.FileType == FileType.OriginalFile);

            var getFilePathQuery = new GetFilePathByExternalIdQuery
            {
                ExternalId = file.Id
            };

            var filePath = await sender.Send(getFilePathQuery, cancellationToken);

            if (filePath == null)
            {
                throw new RequiredPropertyIsNullException(nameof(filePath));
            }

            var unpackDocumentRequestDto = new UnpackDocumentRequestDto
            {
                AccountId = workflow.AccountId,
                WorkflowId = workflow.WorkflowId,
                ProjectId = workflow.ProjectId,
                FilePath = filePath,
                OriginalFileName = document.FileName,
                ExternalTenantId = _userCustomClaims.VirtualTenantId,
                DossierId = document.DossierId,
                DocumentId = document.Id,
                DossierDocumentId = document.DocumentId,
                MetadataFields = document.MetadataFields
            };

            var command = new UnpackDocumentCommand
            {
                Document = unpackDocumentRequestDto
            };

            await sender.Send(command, cancellationToken);

            return;
        }

        // The state is read again because the recovery call above may have changed it.
        var currentState = await documentStateService.GetState(document);

        // Only a state of New leads to anonymization; any other state ends recovery after the
        // save.
        if (currentState == DocumentState.New)
        {
            var anonymizeDocumentCommand = new AnonymizeDocumentCommand
            {
                Document = new AnonymizeDocumentRequestDto
                {
                    DocumentId = document.Id,
                    DossierId = document.DossierId
                }
            };

            await sender.Send(anonymizeDocumentCommand, cancellationToken);

            return;
        }
    }

    /// <summary>
    /// The last flag is true when the document still carries an error state or a process state
    /// after the attempt, whether or not it succeeded.
    /// </summary>
    private static RecoverFaultyDocumentResultItem CreateResult(Document document, bool succeeded) =>
    new(
        document.Id,
        document.DocumentId,
        succeeded,
        document.ErrorState.HasValue || document.ProcessState.HasValue
    );
}
