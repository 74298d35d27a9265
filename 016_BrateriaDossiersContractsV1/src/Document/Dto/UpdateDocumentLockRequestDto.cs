/*
 * Request body that locks or unlocks a document within a dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record UpdateDocumentLockRequestDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; } = null!;

    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; } = null!;

    /// <summary>
    /// The key is PascalCase; a missing value becomes false, which [Required] does not reject.
    /// </summary>
    [Required]
    [JsonPropertyName("ToLocked")]
    public bool ToLocked { get; set; }
}
