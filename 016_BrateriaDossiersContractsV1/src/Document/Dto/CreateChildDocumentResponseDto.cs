/*
 * Carries the result of creating a child document and is serialized with the camelCase names given
 * by JsonPropertyName.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CreateChildDocumentResponseDto
{
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
    
    [Required]
    [JsonPropertyName("originalFileId")]
    public Guid? OriginalFileId { get; set; }
    
    /// <summary>
    /// Only Message lacks [Required], so it may be null. The other four members are nullable only
    /// so that validation rejects a missing value.
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }
    
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }
}
