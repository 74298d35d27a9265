/*
 * Handles the command that locks or unlocks a single document. It rejects a request that lacks the
 * document data, its DocumentId or its DossierId, then loads the document and asks the state
 * service to move it to Locked or Anonymized. It then saves the document, logs the result and
 * publishes a LockUpdated activity. An exception in any step stops the later ones, so no activity
 * is published for a lock change that failed.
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
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentLock;

internal sealed class UpdateDocumentLockCommandHandler : IRequestHandler<UpdateDocumentLockCommand>
{
    private readonly IDocumentRepository _documentRepository;
    private readonly ILogger<UpdateDocumentLockCommandHandler> _logger;
    private readonly IActivityService _activityService;
    private readonly IDocumentStateService _documentStateService;

    public UpdateDocumentLockCommandHandler(
        IDocumentRepository documentRepository,
        ILogger<UpdateDocumentLockCommandHandler> logger,
        IActivityService activityService,
        IDocumentStateService documentStateService)
    {
        _documentRepository = documentRepository;
        _logger = logger;
        _activityService = activityService;
        _documentStateService = documentStateService;
    }
    
    public async Task Handle(UpdateDocumentLockCommand request, CancellationToken cancellationToken)
    {
        // Null fields are reported by throwing RequiredPropertyIsNullException with the property
        // name, not as validation failures.
        if (request.Document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document));
        }

        if (request.Document.DocumentId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DocumentId));
        }

        if (request.Document.DossierId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Document.DossierId));
        }

        // DocumentId.Value cannot fail here because the null case threw above. A document that
        // does not exist is reported with the same exception type as a null field.
        var document = await _documentRepository.GetDocumentByIdAsync(request.Document.DocumentId.Value);
        if (document is null)
        {
            throw new RequiredPropertyIsNullException(nameof(document));
        }

        // Only Locked or, on unlock, back to Anonymized ("Afgerond") is requested. Whether that
        // transition is allowed from the current state is left to the state service.
        var targetState = request.Document.ToLocked ? DocumentState.Locked : DocumentState.Anonymized;
        await _documentStateService.TransitionToState(document, targetState);
            
        // The save comes after the transition, so the state the service set is the one that gets
        // stored.
        await _documentRepository.UpdateDocumentAsync(document);

        _logger.LogInformation("[DossierId={DossierId},DocumentId={DocumentId}] Succesfully updated document state to state {State}.",
            document.DossierId, document.DocumentId, targetState);

        await PublishActivity(document, success: true);
    }
    
    /// <summary>
    /// Builds a LockUpdated activity for the document's own dossier and id, stamped with the
    /// current UTC time, and hands it with the success flag to the activity service.
    /// </summary>
    private async Task PublishActivity(Domain.Entities.Document document, bool success)
        {
            var activity = new DocumentActivity
            {
                DossierId = document.DossierId,
                DocumentId = document.Id,
                TimeStamp = DateTime.UtcNow,
                Type = DocumentActivityType.LockUpdated
            };

            var payload = new LockUpdatedPayload(success);

            await _activityService.PublishActivity(activity, payload);
        }
}
