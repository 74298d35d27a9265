/*
 * Renames a document, re-checks the new name against the length and illegal-character rules, and
 * records the change as a FileNameUpdated activity. The new name is saved with IsFileNameInSync
 * set to false before any check runs. If the document had failed earlier for a name longer than
 * 150 characters, a RecoverFaultyDocumentsCommand for that single document is sent. Afterwards, a
 * new name still over 150 characters, or one holding an illegal character, sets the matching
 * system note, moves the document to Failure and saves it again.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using Brateria.Dossiers.Domain.Constants;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentFileName;

internal sealed class UpdateDocumentFileNameCommandHandler : IRequestHandler<UpdateDocumentFileNameCommand>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ILogger<UpdateDocumentFileNameCommandHandler> _logger;
    private readonly IActivityService _activityService;
    private readonly ISender _sender;
    private readonly IDocumentStateService _documentStateService;

    public UpdateDocumentFileNameCommandHandler(
        IDocumentRepository documentRepository,
        ILogger<UpdateDocumentFileNameCommandHandler> logger,
        IActivityService activityService,
        ISender sender, IDocumentStateService documentStateService)
    {
        _documentRepository = documentRepository;
        _logger = logger;
        _activityService = activityService;
        _sender = sender;
        _documentStateService = documentStateService;
    }

    public async Task Handle(UpdateDocumentFileNameCommand request, CancellationToken cancellationToken)
    {
        if (request.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        if (request.Document.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
        }

        if (request.Document.FileName is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.FileName));
        }

        var document = await _documentRepository.GetDocumentByIdAsync(request.Document.DocumentId.Value);
        if (document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        var oldFileName = document.FileName;

        document.FileName = request.Document.FileName;
        document.IsFileNameInSync = false;

        await _documentRepository.UpdateDocumentAsync(document);

        // All three conditions must hold: the note is the too-long message, the previous name was
        // over 150 characters, and the error state is Failure. For example, a failed 160-character
        // name renamed to a 40-character name triggers recovery; a short old name does not.
        if (document.SystemNote == DocumentConstants.FileNameTooLongMessage && oldFileName.Length > 150 && document.ErrorState == DocumentState.Failure)
        {
            var command = new RecoverFaultyDocumentsCommand()
            {
                RequestData = new Contracts.V1.Document.Dto.RecoverFaultyDocumentsRequestDto()
                {
                    DossierId = document.DossierId,
                    DocumentIds = new List<Guid>()
                    {
                        document.Id
                    }
                }
            };

            await _sender.Send(command, cancellationToken);
        }

        // This runs after the recovery step, so renaming a failed 200-character name to a
        // 180-character one sends the recovery command and then fails the document again with the
        // too-long note.
        if (document.FileName.Length > 150)
        {
            document.SystemNote = DocumentConstants.FileNameTooLongMessage;
            await _documentStateService.TransitionToState(document, DocumentState.Failure);
            await _documentRepository.UpdateDocumentAsync(document);
        }

        // This check runs independently of the length check. A name that is both too long and
        // holds an illegal character ends with the illegal-character note, because that note is
        // written last.
        if (document.FileName.IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0)
        {
            document.SystemNote = IllegalCharacterConstants.IllegalCharactersMessage;
            await _documentStateService.TransitionToState(document, DocumentState.Failure);
            await _documentRepository.UpdateDocumentAsync(document);
        }

        // The activity is published even when a check above failed the document. It carries the
        // old name captured before the update and the name now stored.
        await PublishActivity(document, oldFileName);

        _logger.LogInformation(
            "[DossierId={DossiersId}] Successfully updated document filename for document {OldFileName} with Id {DocumentId} to {NewFileName}",
            document.DossierId, oldFileName, document.Id, request.Document.FileName);
    }

    private async Task PublishActivity(Domain.Entities.Document document, string oldName)
    {
        var activity = new DocumentActivity
        {
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DocumentActivityType.FileNameUpdated
        };

        var payloadInfo = new FileNameUpdatedPayload(oldName, document.FileName);

        await _activityService.PublishActivity(activity, payloadInfo);
    }
}
