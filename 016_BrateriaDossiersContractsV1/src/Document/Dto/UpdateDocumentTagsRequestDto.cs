/*
 * Holds a request that sets a document's tags as a string array. [Required] rejects a null id or
 * array, but an empty array still passes validation.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record UpdateDocumentTagsRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; init; }

    [Required]
    [JsonPropertyName("tags")]
    public string[]? Tags { get; init; }
}
