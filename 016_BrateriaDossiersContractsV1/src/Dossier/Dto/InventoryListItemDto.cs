/*
 * Describes one inventory row of a dossier document as a JSON contract: each property maps to a
 * camelCase wire key through JsonPropertyName, and DataAnnotations [Required] marks what
 * validation demands. Most properties are nullable and start as null, so a field missing from the
 * JSON stays null and fails its Required check.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public sealed record InventoryListItemDto
{
    [Required]
    [JsonPropertyName("originalFileName")]
    public string? OriginalFileName { get; set; } = null!;

    [Required]
    [JsonPropertyName("isAttachment")]
    public bool? IsAttachment { get; set; } = null!;

    [Required]
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; } = null!;

    /// <summary>
    /// Required only checks for null here, so an empty array passes.
    /// </summary>
    [Required]
    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; } = null!;

    [Required]
    [JsonPropertyName("comment")]
    public string? Comment { get; set; } = null!;

    [Required]
    [JsonPropertyName("isPublic")]
    public bool? IsPublic { get; set; } = null!;

    [Required]
    [JsonPropertyName("pageCountStart")]
    public int? PageCountStart { get; set; } = null!;

    [Required]
    [JsonPropertyName("pageCountEnd")]
    public int? PageCountEnd { get; set; } = null!;

    [Required]
    [JsonPropertyName("originalFileCreatedBy")]
    public string? OriginalFileCreatedBy { get; set; } = null!;

    [Required]
    [JsonPropertyName("originalFileCreationDate")]
    public DateTime? OriginalFileCreationDate { get; set; } = null!;

    [Required]
    [JsonPropertyName("originalFileLastModifiedDate")]
    public DateTime? OriginalFileLastModifiedDate { get; set; } = null!;

    /// <summary>
    /// The only member without [Required], so a null list of refusal grounds passes validation.
    /// </summary>
    [JsonPropertyName("refusalGrounds")]
    public string[]? RefusalGrounds { get; set; } = null!;

    [Required]
    [JsonPropertyName("subsets")]
    public string[]? Subsets { get; set; } = null!;

    [Required]
    [JsonPropertyName("documentState")]
    public DocumentState? DocumentState { get; set; } = null!;

    [Required]
    [JsonPropertyName("duplicateCount")]
    public int? DuplicateCount { get; set; } = null!;

    [Required]
    [JsonPropertyName("isDeduplicated")]
    public bool? IsDeduplicated { get; set; } = null!;
    
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; } = null!;
    
    /// <summary>
    /// Non-nullable, so [Required] can never fail here, and a missing JSON key leaves false.
    /// </summary>
    [Required]
    [JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; set; }
    
    
    /// <summary>
    /// Serialization uses the attribute's key, not the property name, so senders must match that
    /// key exactly as written.
    /// </summary>
    [Required]
    [JsonPropertyName("isRemovedWithDedulpication")]
    public bool IsRemovedWithDeduplication { get; set; }
    
    /// <summary>
    /// By default Required rejects null, empty and whitespace-only strings.
    /// </summary>
    [Required]
    [JsonPropertyName("metadataFields")]
    public string MetadataFields { get; set; } = null!;
}
