/*
 * Request body for storing a document hash, scoped by document, dossier and virtual tenant IDs,
 * all required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record UpdateDocumentHashRequestDto
{
    /// <summary>
    /// Nullable, so [Required] rejects a missing ID rather than accepting Guid's default.
    /// </summary>
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; } = null!;

    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; } = null!;

    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; } = null!;

    [Required]
    [JsonPropertyName("documentHash")]
    public string DocumentHash { get; set; } = null!;
}
