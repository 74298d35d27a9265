/*
 * Request to remove one page comment, naming the document and the comment's own id. Both are
 * nullable, so [Required] rejects the request if either is missing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record DeletePageCommentRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }

    [Required]
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }
}
