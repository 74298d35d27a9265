/*
 * Request body that renames a document, carrying the target document ID and the new file name,
 * both required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record UpdateDocumentFileNameRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; } = null!;

    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = null!;
}
