using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the Recovered document activity: the state before and after the recovery.
/// </summary>
[Activity(DocumentActivityType.Recovered, 1)]
public record RecoveredPayload(DocumentState OldState, DocumentState NewState) : IPayload;
