/*
 * Request body naming a document and its dossier. Both are nullable, so an omitted field stays
 * null and fails [Required].
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record AnonymizeDocumentRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
}
