/*
 * Result of creating a document. Every member is marked [Required], so a validated response
 * carries all five values, including Message.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CreateDocumentResponseDto
{
    /// <summary>
    /// Value types are nullable so that an absent JSON property stays null and fails [Required]. A
    /// plain Guid would default to Guid.Empty and pass.
    /// </summary>
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
    
    [Required]
    [JsonPropertyName("originalFileId")]
    public Guid? OriginalFileId { get; set; }
    
    [Required]
    [JsonPropertyName("message")]
    public string? Message { get; set; }
    
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }
}
