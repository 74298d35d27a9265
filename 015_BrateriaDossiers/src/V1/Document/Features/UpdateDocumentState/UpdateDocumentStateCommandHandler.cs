/*
 * Moves a stored document to a new state, updates its data, saves it, and then records what
 * happened as activities. The handler checks that the command carries a document with an id and
 * loads that document, throwing if it is missing. It then maps the contract state to the domain
 * state, applies the transition and the data changes, and saves the document. Only after the save
 * does it log and publish a StateUpdated activity carrying the old and new states. Last, it
 * publishes one activity for each activity type the request lists.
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
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;
using DomainDocumentStates = Brateria.Dossiers.Domain.Enums.DocumentState;
using DomainDocumentActivityType = Brateria.Dossiers.Domain.Enums.DocumentActivityType;
using ContractsDocumentState = Brateria.Dossiers.Contracts.V1.Document.Enums.DocumentState;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentState;

internal sealed class UpdateDocumentStateCommandHandler(
    IDocumentRepository documentRepository,
    ILogger<UpdateDocumentStateCommandHandler> logger,
    IActivityService activityService,
    IDocumentStateService documentStateService,
    ICreator<ContractsDocumentState, DomainDocumentStates> documentStateCreator,
    IDocumentService documentService,
    ICreator<DocumentActivityType, DomainDocumentActivityType> documentActivityTypeCreator) : IRequestHandler<UpdateDocumentStateCommand>
{
    public async Task Handle(UpdateDocumentStateCommand command, CancellationToken cancellationToken)
    {
        if (command.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Document));
        }

        if (!command.Document.DocumentId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(command.Document.DocumentId));
        }

        var document = await documentRepository.GetDocumentByIdAsync(command.Document.DocumentId.Value);

        if (document is null)
        {
            throw new KeyNotFoundException($"Document with id {command.Document.DocumentId.Value} could not be found.");
        }

        // Read before the transition so that the log line and the StateUpdated payload can both
        // report the state the document had before this request.
        var oldState = document.State;

        // State must hold a value, because reading Value on an empty nullable throws
        // InvalidOperationException.
        var state = await documentStateCreator.CreateAsync(command.Document.State!.Value);

        await documentStateService.TransitionToState(document, state);
        documentService.UpdateDocumentData(document, command.Document.FileName, command.Document.Comment, command.Document.DocumentTags, command.Document.SystemNote);

        // Activities are published only after this save, so a failed save publishes nothing.
        await documentRepository.UpdateDocumentAsync(document);

        // The new state is logged from the contract enum in the command, while the old state comes
        // from the domain entity.
        logger.LogInformation("[DossierId={DossierId}] Succesfully updated document state to {DocumentState} from {OldDocumentState} for document {DocumentName} with id {DocumentId}.",
            document.DossierId, command.Document.State, oldState, document.FileName, document.Id);

        // The StateUpdated activity is always published before any activity types listed in the
        // request.
        await PublishStateUpdateActivity(document, command.Document, oldState, state);
        await PublishActivities(document, command.Document);
    }

    /// <summary>
    /// Maps each requested contract activity type to a domain type and publishes all of them
    /// together as one batch, each stamped with the document's dossier, the document id and the
    /// current UTC time. A null list publishes nothing, while an empty list still reaches
    /// PublishActivities with no items.
    /// </summary>
    private async Task PublishActivities(Domain.Entities.Document document, UpdateDocumentStateRequestDto requestData)
    {
        if (requestData.ActivityTypes is null)
        {
            return;
        }

        var activities = new List<DocumentActivity>();

        foreach (var contractActivityType in requestData.ActivityTypes)
        {
            var activityType = await documentActivityTypeCreator.CreateAsync(contractActivityType);

            var activity = new DocumentActivity
            {
                DossierId = document.DossierId,
                DocumentId = document.Id,
                TimeStamp = DateTime.UtcNow,
                Type = activityType,
                UserName = requestData.Username ?? "system"
            };

            activities.Add(activity);
        }

        await activityService.PublishActivities(activities);
    }

    /// <summary>
    /// Builds the StateUpdated activity, which has no UserName, unlike those from
    /// PublishActivities. Its payload holds the old and new states along with the requested tags,
    /// file name, comment and system note.
    /// </summary>
    private async Task PublishStateUpdateActivity(Domain.Entities.Document document, UpdateDocumentStateRequestDto requestData, DomainDocumentStates oldState, DomainDocumentStates newState)
    {
        var activity = new DocumentActivity
        {
            DossierId = document.DossierId,
            DocumentId = document.Id,
            TimeStamp = DateTime.UtcNow,
            Type = DomainDocumentActivityType.StateUpdated
        };

        // A null system note is sent as an empty string. The tags, file name and comment pass
        // through unchanged, nulls included.
        var payload = new StateUpdatedPayload(oldState, newState, requestData.DocumentTags, requestData.FileName, requestData.Comment, requestData.SystemNote ?? string.Empty);

        await activityService.PublishActivity(activity, payload);
    }
}
