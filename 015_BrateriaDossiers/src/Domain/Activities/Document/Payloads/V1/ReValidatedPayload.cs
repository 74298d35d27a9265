using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the ReValidated document activity: the state before and after, and the process id.
/// </summary>
[Activity(DocumentActivityType.ReValidated, 1)]
public record ReValidatedPayload : IPayload
{
    public ReValidatedPayload(DocumentState oldState, DocumentState newState, int processId)
    {
        OldState = oldState;
        NewState = newState;
        ProcessId = processId;
    }

    public DocumentState OldState { get; init; }
    public DocumentState NewState { get; init; }
    public int ProcessId { get; init; }
}
