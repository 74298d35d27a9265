/*
 * Applies a metadata update to one document. Handle checks the request, loads the document once
 * and dispatches on CalleeAction. The Finalized, ValidationReady and CreateChild paths each
 * snapshot the fields they touch, apply the new values through the document service and move the
 * state where the path requires it. Each then saves, replaces page comments when a DossierId is
 * given, and publishes a MetadataUpdated activity listing only the fields whose values differ.
 * After any supported action, SyncRemovedState aligns the removed flag with the request on that
 * same document instance, and an empty response DTO is returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Constants;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using DocumentState = Brateria.Dossiers.Domain.Enums.DocumentState;
using DossierDocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentMetadata;

public partial class UpdateDocumentMetadataCommandHandler : IRequestHandler<UpdateDocumentMetadataCommand,
    UpdateDocumentMetadataResponseDto>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly IDocumentService _documentService;
    private readonly IPageCommentRepository _documentCommentRepository;
    /// <summary>
    /// Turns page comment request DTOs into PageComment entities before they are stored.
    /// </summary>
    private readonly ICreator<CreatePageCommentRequestDto, PageComment> _documentCommentCreator;
    private readonly IDocumentStateService _documentStateService;
    private readonly IActivityService _activityService;
    /// <summary>
    /// Maps the request's contract-level DocumentState onto the domain DocumentState; the using
    /// aliases keep the two same-named enums apart.
    /// </summary>
    private readonly ICreator<DossierDocumentState, DocumentState> _stateCreator;
    private readonly ILogger<UpdateDocumentMetadataCommandHandler> _logger;
    /// <summary>
    /// Used, together with the restore service below, only by SyncRemovedState.
    /// </summary>
    private readonly IMarkDocumentRemovedService _markDocumentRemovedService;
    private readonly IDocumentRestoreService _documentRestoreService;

    public UpdateDocumentMetadataCommandHandler(IDocumentRepository documentRepository,
        IPageCommentRepository documentCommentRepository, ILogger<UpdateDocumentMetadataCommandHandler> logger,
        IActivityService activityService, ICreator<CreatePageCommentRequestDto,
            PageComment> documentCommentCreator, IDocumentService documentService,
        IDocumentStateService documentStateService, 
        ICreator<DossierDocumentState, DocumentState> creator,
        IMarkDocumentRemovedService markDocumentRemovedService,
        IDocumentRestoreService documentRestoreService)
    {
        _documentRepository = documentRepository;
        _documentCommentRepository = documentCommentRepository;
        _documentCommentCreator = documentCommentCreator;
        _documentService = documentService;
        _documentStateService = documentStateService;
        _stateCreator = creator;
        _logger = logger;
        _activityService = activityService;
        _markDocumentRemovedService = markDocumentRemovedService;
        _documentRestoreService = documentRestoreService;
    }

    public async Task<UpdateDocumentMetadataResponseDto> Handle(
        UpdateDocumentMetadataCommand request, CancellationToken cancellationToken)
    {
        if (request.DocumentMetadata is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata));
        }

        // A Guid.Empty id is rejected the same way as a missing one, before any repository call.
        if (request.DocumentMetadata.DocumentId is null || request.DocumentMetadata.DocumentId == Guid.Empty)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata.DocumentId));
        }

        var document =
            await _documentRepository.GetDocumentByIdAsync(request.DocumentMetadata.DocumentId.Value);
        // A nonexistent document is reported with the null-property exception, named after the
        // entity type.
        if (document is null) throw new RequiredPropertyIsNullException(nameof(Domain.Entities.Document));

        switch (request.DocumentMetadata.CalleeAction)
        {
            case ActionType.Finalized:
                await HandleFinalizedActionType(request, document);
                break;
            case ActionType.ValidationReady:
                await HandleValidationReadyActionType(request, document);
                break;
            case ActionType.CreateChild:
                await HandleCreateChildActionType(request, document);
                break;
            case ActionType.General:
                // General is the only path that receives the cancellation token and not the loaded
                // document.
                await HandleGeneralActionType(request, cancellationToken);
                break;
            default:
                // Any other value, including an undefined enum value cast in, throws here before
                // SyncRemovedState runs, so the removal state is left as it was.
                throw new NotSupportedException($"ActionType {request.DocumentMetadata.CalleeAction} is not supported.");
        }

        // Runs after the action handler has already saved the document. A missing DossierId falls
        // back to the dossier stored on the document.
        await SyncRemovedState(request.DocumentMetadata, document);

        // The response carries no data; callers learn only that no exception was thrown.
        return new UpdateDocumentMetadataResponseDto();
    }
    
    /// <summary>
    /// Compares the requested IsRemoved with the document's nullable IsRemoved, where null counts
    /// as not removed. For example, a request with IsRemoved true on a document whose flag is null
    /// marks it removed, while false on that same document does nothing.
    /// </summary>
    private async Task SyncRemovedState(UpdateDocumentMetadataRequestDto documentMetadata, Domain.Entities.Document document)
    {
        int dossierId = documentMetadata.DossierId ?? document.DossierId;

        if (documentMetadata.IsRemoved && document.IsRemoved != true)
        {
            // The single document id is passed as a one-element array. The refusal grounds, the
            // comment and the DetachChildren choice come straight from the request.
            await _markDocumentRemovedService.MarkRemovedAsSystem([document.Id], dossierId, documentMetadata.RefusalGroundsFromRemoving, documentMetadata.CommentFromRemoving, documentMetadata.DetachChildren);
        }
        else if (!documentMetadata.IsRemoved && document.IsRemoved == true)
        {
            await _documentRestoreService.Restore([document.Id], dossierId);
        }
        else if (documentMetadata.IsRemoved && document.IsRemoved == true)
        {
            // Document is already removed, but data might have changed, so update it.
            var commentChanged = documentMetadata.CommentFromRemoving is not null && documentMetadata.CommentFromRemoving != document.CommentFromRemoving;
            // A null value in the request never counts as a change, so leaving out the comment or
            // the grounds keeps the stored one.
            var refusalGroundsChanged = documentMetadata.RefusalGroundsFromRemoving is not null && documentMetadata.RefusalGroundsFromRemoving != document.RefusalGroundsFromRemoving;
            
            if (commentChanged || refusalGroundsChanged)
            {
                _documentService.UpdateRemovalData(document, documentMetadata.CommentFromRemoving, documentMetadata.RefusalGroundsFromRemoving);
                // This branch saves the document here because the change is made on the entity
                // through the document service.
                await _documentRepository.UpdateDocumentAsync(document);
            }
        }
        // else: document is not removed and state is not removed either -> no action needed
    }

    /// <summary>
    /// Passes only the original file's creation date, last-modified date and creator to the
    /// document service, and makes no state transition.
    /// </summary>
    private async Task HandleCreateChildActionType(UpdateDocumentMetadataCommand request, Domain.Entities.Document document)
    {
        if (request.DocumentMetadata is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata));
        }

        // Old values are captured before the service changes the entity, so BuildChanges can
        // compare them afterwards.
        var oldCreation = document.OriginalFileCreationDate;
        var oldModified = document.OriginalFileLastModifiedDate;
        var oldCreatedBy = document.OriginalFileCreatedBy;
        
        _documentService.UpdateDocumentMetadata(
            document,
            request.DocumentMetadata.CreationDate,
            request.DocumentMetadata.DateLastModified,
            request.DocumentMetadata.OriginalFileCreatedBy
        );
        
       await _documentRepository.UpdateDocumentAsync(document);

       // Handle comments
       if (request.DocumentMetadata.DossierId != null)
       {
        await CreatePageComments(request.DocumentMetadata.PageComments, request.DocumentMetadata.DossierId.Value, document.Id);
       }

       var changes = BuildChanges(new[]
            {
            ("OriginalFileCreationDate", (object?)oldCreation, (object?)document.OriginalFileCreationDate),
            ("OriginalFileLastModifiedDate", (object?)oldModified, (object?)document.OriginalFileLastModifiedDate),
            ("OriginalFileCreatedBy", (object?)oldCreatedBy, (object?)document.OriginalFileCreatedBy)
            });

        await PublishMetadataActivity(document, changes);

        _logger.LogInformation("[DossierId={DossierId}] Succesfully updated document metadata for document id: {DocumentId}.", 
            document.DossierId, document.Id);
    }

    /// <summary>
    /// Requires IsPublic and PageCountEnd as well as the metadata itself. It applies the processed
    /// data and moves the document to the state mapped from the request, then may override that
    /// state with Failure for a bad file name.
    /// </summary>
    private async Task HandleFinalizedActionType(UpdateDocumentMetadataCommand request, Domain.Entities.Document document)
    {
        if (request.DocumentMetadata is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata));
        }

        if (request.DocumentMetadata.IsPublic is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata.IsPublic));
        }

        if (request.DocumentMetadata.PageCountEnd is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata.PageCountEnd));
        }

        // Collections are flattened to "|"-joined strings so BuildChanges compares their content
        // rather than list references; for example, tags a and b give "a|b". A null RefusalGrounds
        // becomes an empty string, so null and an empty list read as unchanged.
        var oldTags = string.Join("|", document.Tags);
        var oldRefusal = document.RefusalGrounds == null ? string.Empty : string.Join("|", document.RefusalGrounds);
        var oldPublic = document.IsPublic;
        var oldPageEnd = document.PageCountEnd;
        var oldComment = document.Comment;
        var oldFileName = document.FileName;
        var oldState = document.State;
        var oldSystemNote = document.SystemNote;
       
        _documentService.UpdateDocumentProcessedData(
            document,
            request.DocumentMetadata.RefusalGrounds,
            request.DocumentMetadata.DocumentTags,
            request.DocumentMetadata.PageCountEnd,
            request.DocumentMetadata.IsPublic,
            request.DocumentMetadata.Comment,
            request.DocumentMetadata.FileName
        );

        // The requested state is applied only after the processed data, so the checks below see
        // the updated file name.
        var newState = await _stateCreator.CreateAsync(request.DocumentMetadata.DocumentState);
        await _documentStateService.TransitionToState(document, newState);

        // This part is for backwards compatibility
        if (document.State == DocumentState.Anonymized)
        {
            // Tested after the transition, so it follows the state the service actually set, not
            // just the requested one.
            document.IsFileNameInSync = true;
        }

        // A stored file name containing an illegal character forces a second transition to Failure
        // with an explanatory system note, replacing the requested state.
        if (document.FileName.IndexOfAny(Brateria.Dossiers.Constants.IllegalCharacterConstants.IllegalFileNameChars) >= 0)
        {
            newState = DocumentState.Failure;
            document.SystemNote = Brateria.Dossiers.Constants.IllegalCharacterConstants.IllegalCharactersMessage;
            await _documentStateService.TransitionToState(document, newState);
        }
      
        // Runs after the illegal-character check, so when both apply the system note ends up as
        // the too-long message. A name of exactly 150 characters still passes.
        if (request.DocumentMetadata.FileName is not null && request.DocumentMetadata.FileName.Length > 150)
        {
            newState = DocumentState.Failure;
            document.SystemNote = DocumentConstants.FileNameTooLongMessage;
            await _documentStateService.TransitionToState(document, newState);
        }
        
        // Runs after every transition and before the save, so its changes are persisted together
        // with the new state.
        _documentService.ResetProcessData(document);

        await _documentRepository.UpdateDocumentAsync(document);

        if (request.DocumentMetadata.DossierId != null)
        {
            await CreatePageComments(request.DocumentMetadata.PageComments, request.DocumentMetadata.DossierId.Value, document.Id);
        }

        // State and SystemNote are included, so a forced Failure shows up in the published
        // activity.
        var changes = BuildChanges(new[]
        {
            ("Tags", (object?)oldTags, (object?)string.Join("|", document.Tags)),
            ("RefusalGrounds", (object?)oldRefusal, (object?)(document.RefusalGrounds == null ? string.Empty : string.Join("|", document.RefusalGrounds))),
            ("IsPublic", (object?)oldPublic, (object?)document.IsPublic),
            ("PageCountEnd", (object?)oldPageEnd, (object?)document.PageCountEnd),
            ("Comment", (object?)oldComment, (object?)document.Comment),
            ("FileName", (object?)oldFileName, (object?)document.FileName),
            ("State", (object?)oldState, (object?)document.State),
            ("SystemNote", (object?)oldSystemNote, (object?)document.SystemNote)
        });

        await PublishMetadataActivity(document, changes);

        _logger.LogInformation("[DossierId={DossierId}] Successfully anonymized document with Id: {DocumentId}",
           request.DocumentMetadata.DossierId, document.DocumentId);
    }

    /// <summary>
    /// Always targets ValidationReady; the request's DocumentState is not consulted on this path.
    /// </summary>
    private async Task HandleValidationReadyActionType(UpdateDocumentMetadataCommand request,
        Domain.Entities.Document document)
    {
        if (request.DocumentMetadata is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DocumentMetadata));
        }

        var oldTags = string.Join("|", document.Tags);
        var oldRefusal = document.RefusalGrounds == null ? string.Empty : string.Join("|", document.RefusalGrounds);
        var oldPageStart = document.PageCountStart;
        var oldCreation = document.OriginalFileCreationDate;
        var oldModified = document.OriginalFileLastModifiedDate;
        var oldCreatedBy = document.OriginalFileCreatedBy;
        var oldState = document.State;
        
        _documentService.UpdateManualValidationReadyData(
            document,
            request.DocumentMetadata.RefusalGrounds,
            request.DocumentMetadata.DocumentTags,
            request.DocumentMetadata.PageCountStart,
            request.DocumentMetadata.CreationDate,
            request.DocumentMetadata.DateLastModified,
            request.DocumentMetadata.OriginalFileCreatedBy
        );
         
        // State must be set after updating the metadata, otherwise the state would be reset
        await _documentStateService.TransitionToState(document, DocumentState.ValidationReady);
        
        // Saved after the transition, so the metadata and the ValidationReady state go into the
        // same update call.
        await _documentRepository.UpdateDocumentAsync(document);

        if (request.DocumentMetadata.DossierId != null)
        {
            await CreatePageComments(request.DocumentMetadata.PageComments, request.DocumentMetadata.DossierId.Value, document.Id);
        }

        var changes = BuildChanges(new[]
        {
            ("Tags", (object?)oldTags, (object?)string.Join("|", document.Tags)),
            ("RefusalGrounds", (object?)oldRefusal, (object?)(document.RefusalGrounds == null ? string.Empty : string.Join("|", document.RefusalGrounds))),
            ("PageCountStart", (object?)oldPageStart, (object?)document.PageCountStart),
            ("OriginalFileCreationDate", (object?)oldCreation, (object?)document.OriginalFileCreationDate),
            ("OriginalFileLastModifiedDate", (object?)oldModified, (object?)document.OriginalFileLastModifiedDate),
            ("OriginalFileCreatedBy", (object?)oldCreatedBy, (object?)document.OriginalFileCreatedBy),
            ("State", (object?)oldState, (object?)document.State)
        });

        await PublishMetadataActivity(document, changes);

        _logger.LogInformation("[DossierId={DossierId}] Document with Id: {DocumentId} successfully prepared, manual validation ready.",
            request.DocumentMetadata.DossierId, request.DocumentMetadata.DocumentId);
    }
    
    /// <summary>
    /// Replaces rather than merges. Every existing comment of the document in that dossier is
    /// deleted first, then each DTO is turned into a comment and stored one at a time, with its
    /// CommentId as the comment id.
    /// </summary>
    private async Task CreatePageComments(PageCommentDto[] pageComments, int dossierId, Guid documentId)
    {
        await _documentCommentRepository.DeleteDocumentCommentsByDocumentIds([documentId], dossierId);
        
        // With an empty array the delete above still runs, so the document ends up with no
        // comments.
        if (pageComments.Length != 0)
        {   
            foreach (var pageCommentDto in pageComments)
            {
                var createRequest = new CreatePageCommentRequestDto
                {
                    Id = pageCommentDto.CommentId,
                    Creator = pageCommentDto.Creator,
                    CommentText = pageCommentDto.CommentText,
                    DocumentId = documentId,
                    DossierId = dossierId,
                    PageNumber = pageCommentDto.PageNumber,
                    TimeStamp = pageCommentDto.TimeStamp,
                };
                var pageComment = await _documentCommentCreator.CreateAsync(createRequest);
                await _documentCommentRepository.CreateOrUpdateDocumentCommentAsync(pageComment);
            }
        }
    }

    /// <summary>
    /// Uses object.Equals, which treats two nulls as equal and compares boxed numbers, dates,
    /// booleans and enums by value. For example, PageCountEnd going from 10 to 12 yields one entry
    /// (PageCountEnd, 10, 12), while identical values add none. The order of the input is kept.
    /// </summary>
    private static List<MetadataFieldChange> BuildChanges(IEnumerable<(string, object?, object?)> pairs)
    {
        var list = new List<MetadataFieldChange>();
        foreach (var (field, oldVal, newVal) in pairs)
        {
            if (!Equals(oldVal, newVal))
            {
                list.Add(new MetadataFieldChange(field, oldVal, newVal));
            }
        }
        return list;
    }

    private async Task PublishMetadataActivity(Domain.Entities.Document document, List<MetadataFieldChange> changes)
    {
        // No activity is published when nothing changed, so an update that repeats the stored
        // values leaves no trace.
        if (changes.Count == 0) return;

        var activity = new DocumentActivity
        {
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = Domain.Enums.DocumentActivityType.MetadataUpdated
        };

        var payload = new MetadataUpdatedPayload(changes);

        await _activityService.PublishActivity(activity, payload);
    }
}
