using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the Restore document activity: the state before and after the restore.
/// </summary>
[Activity(DocumentActivityType.Restore, 1)]
public record RestoredPayload : IPayload
{
    public RestoredPayload(DocumentState oldState, DocumentState newState)
    {
        OldState = oldState;
        NewState = newState;
    }

    public DocumentState OldState { get; init; }
    public DocumentState NewState { get; init; }
}
