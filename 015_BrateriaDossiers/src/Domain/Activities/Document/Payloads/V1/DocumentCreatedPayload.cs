using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the payload for the Created document activity: the hash, file name, subset and metadata the document was created with.
/// </summary>
[Activity(DocumentActivityType.Created, 1)]
public record DocumentCreatedPayload(string? DocumentHash, string? FileName, Guid? SubsetId, string? MetadataFields) : IPayload;
