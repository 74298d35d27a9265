using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload associated with the "MarkRemoved" action in the document activity log.
/// Contains additional context about the action being taken, including any comments provided for the marking.
/// </summary>
/// <param name="Comment">
/// An optional comment providing additional details about the "MarkRemoved" action.
/// </param>
/// <param name="RefusalGround">
/// The reason for marking the document for removal.
/// </param>
[Activity(DocumentActivityType.MarkRemoved, 1)]
public record MarkRemovedPayload(string Comment, string RefusalGround) : IPayload;
