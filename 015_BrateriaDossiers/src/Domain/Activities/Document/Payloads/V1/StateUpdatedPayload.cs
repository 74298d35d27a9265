using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the StateUpdated document activity: the state change with the tags, file name, comment and system note sent with it.
/// </summary>
[Activity(DocumentActivityType.StateUpdated, 1)]
public record StateUpdatedPayload(DocumentState OldState, DocumentState NewState, string? DocumentTags, string? FileName, string? Comment, string SystemNote) : IPayload;
