/*
 * Replaces a document's comment, stores the change, publishes a CommentUpdated activity with the
 * old and new comment, and then logs. The handler checks the request, the document id and the
 * loaded document in that order, throwing RequiredPropertyIsNullException for whichever is
 * missing. The repository update is awaited before the activity is published, so an activity is
 * sent only after the update call has returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentComment;

internal sealed class UpdateDocumentCommentCommandHandler : IRequestHandler<UpdateDocumentCommentCommand>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ILogger<UpdateDocumentCommentCommandHandler> _logger;
    private readonly IActivityService _activityService;

    public UpdateDocumentCommentCommandHandler(
        IDocumentRepository documentRepository,
        ILogger<UpdateDocumentCommentCommandHandler> logger,
        IActivityService activityService)
    {
        _documentRepository = documentRepository;
        _logger = logger;
        _activityService = activityService;
    }

    public async Task Handle(UpdateDocumentCommentCommand request, CancellationToken cancellationToken)
    {
        if (request.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        if (request.Document.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
        }

        var document = await _documentRepository.GetDocumentByIdAsync(request.Document.DocumentId.Value);

        if (document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(document));
        }

        var oldComment = document.Comment;

        // Blank or whitespace-only input clears the comment. For example, "  " is stored as null,
        // so the activity's new value is null rather than the spaces.
        document.Comment = string.IsNullOrWhiteSpace(request.Document.Comment) ? null : request.Document.Comment;

        await _documentRepository.UpdateDocumentAsync(document);

        // document.Comment is passed rather than the request value, so the activity records the
        // normalized comment. The log below prints the raw request comment.
        await PublishActivity(document, oldComment, document.Comment);

        _logger.LogInformation(
            "[DossierId={DossierId}] Succesfully updated document comment for document {DocumentName} with Id {DocumentId} from {OldComment} to {NewComment}.",
            document.DossierId, document.FileName, request.Document.DocumentId, oldComment, request.Document.Comment);
    }

    /// <summary>
    /// Builds an activity stamped with the current UTC time and the document's dossier and id, and
    /// hands it to the activity service together with the old/new comment payload.
    /// </summary>
    private async Task PublishActivity(Domain.Entities.Document document, string oldComment, string newComment)
    {
        var activity = new DocumentActivity
        {
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.CommentUpdated
        };

        var payloadInfo = new CommentUpdatedPayload(oldComment, newComment);

        await _activityService.PublishActivity(activity, payloadInfo);
    }
}
