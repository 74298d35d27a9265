/*
 * Request body for changing a document's comment, identified by its ID; only the ID is validated
 * as required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record UpdateDocumentCommentRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; } = null!;

    [JsonPropertyName("comment")]
    public string? Comment { get; set; } = null!;
}
