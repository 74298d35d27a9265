using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the Move document activity, which defines the movement of a document within a structured sequence.
/// </summary>
/// <param name="OldOrderIndex">The previous order index of the document prior to the move.</param>
/// <param name="NewOrderIndex">The updated order index of the document following the move.</param>
[Activity(DocumentActivityType.Move, 1)]
public record MovePayload(string OldOrderIndex, string NewOrderIndex) : IPayload;
