using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the FileNameUpdated document activity: the file name before and after the change.
/// </summary>
[Activity(DocumentActivityType.FileNameUpdated, 1)]
public record FileNameUpdatedPayload(string? OldFileName, string? NewFileName) : IPayload;
