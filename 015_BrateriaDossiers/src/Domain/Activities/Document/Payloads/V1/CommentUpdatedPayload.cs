using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the CommentUpdated document activity: the comment before and after the change.
/// </summary>
[Activity(DocumentActivityType.CommentUpdated, 1)]
public record CommentUpdatedPayload(string? OldComment, string? NewComment) : IPayload;
