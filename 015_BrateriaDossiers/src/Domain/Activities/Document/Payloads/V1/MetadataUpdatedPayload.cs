using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Activities.Attributes;
using Brateria.Dossiers.Domain.Enums;

namespace Brateria.Dossiers.Domain.Activities.Document.Payloads.V1;

/// <summary>
/// Represents the updated metadata fields for a document, including changes to specific metadata fields.
/// </summary>
/// <param name="Changes">
/// A list of <see cref="MetadataFieldChange"/> objects representing the specific field changes in metadata for the document.
/// Each change contains details about the field and its newly updated value.
/// </param>
[Activity(DocumentActivityType.MetadataUpdated, 1)]
public record MetadataUpdatedPayload(IReadOnlyList<MetadataFieldChange> Changes) : IPayload;
