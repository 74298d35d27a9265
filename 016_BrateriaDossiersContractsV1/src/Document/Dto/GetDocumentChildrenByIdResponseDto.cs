/*
 * Returns one document identifier; Required cannot fail here, since a missing Guid becomes
 * Guid.Empty.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record GetDocumentChildrenByIdResponseDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid DocumentId { get; set; }
}
