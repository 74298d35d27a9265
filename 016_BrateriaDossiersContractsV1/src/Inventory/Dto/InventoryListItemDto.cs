/*
 * Describes one document row of a dossier inventory list as JSON, covering file names, tags, page
 * range, file creation metadata, processing flags and sender and receiver emails. Most properties
 * are marked Required yet typed nullable, so the type allows null while validation rejects it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Inventory.Dto;

public sealed record InventoryListItemDto
{
    [Required]
    [JsonPropertyName("originalFileName")]
    public string? OriginalFileName { get; set; }

    [Required]
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [Required]
    [JsonPropertyName("isAttachment")]
    public bool? IsAttachment { get; set; }

    [Required]
    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; }

    [Required]
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    [Required]
    [JsonPropertyName("isPublic")]
    public bool? IsPublic { get; set; }

    [Required]
    [JsonPropertyName("pageCountStart")]
    public int? PageCountStart { get; set; }

    [Required]
    [JsonPropertyName("pageCountEnd")]
    public int? PageCountEnd { get; set; }

    /// <summary>
    /// Plain bool, so Required cannot tell an absent value from false.
    /// </summary>
    [Required]
    [JsonPropertyName("isFinished")]
    public bool IsFinished { get; set; }

    [Required]
    [JsonPropertyName("originalFileCreatedBy")]
    public string? OriginalFileCreatedBy { get; set; }

    [Required]
    [JsonPropertyName("originalFileCreationDate")]
    public DateTime? OriginalFileCreationDate { get; set; }

    [Required]
    [JsonPropertyName("originalFileLastModifiedDate")]
    public DateTime? OriginalFileLastModifiedDate { get; set; }

    /// <summary>
    /// Not Required, unlike most neighbours, so it may be omitted or null.
    /// </summary>
    [JsonPropertyName("refusalGrounds")]
    public string[]? RefusalGrounds { get; set; }

    [Required]
    [JsonPropertyName("subsets")]
    public string[]? Subsets { get; set; }

    /// <summary>
    /// Enum from the Document contracts; nullable so Required can reject a missing state.
    /// </summary>
    [Required]
    [JsonPropertyName("documentState")]
    public DocumentState? DocumentState { get; set; }

    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }

    [Required]
    [JsonPropertyName("duplicateCount")]
    public int? DuplicateCount { get; set; }

    /// <summary>
    /// Optional like refusalGrounds, with no Required attribute.
    /// </summary>
    [JsonPropertyName("isFailure")]
    public bool? IsFailure { get; set; }

    [Required]
    [JsonPropertyName("isDeduplicated")]
    public bool? IsDeduplicated { get; set; }

    /// <summary>
    /// Plain bool like IsFinished: an omitted value deserializes as false and still passes
    /// Required.
    /// </summary>
    [Required]
    [JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; set; }

    [Required]
    [JsonPropertyName("senderEmail")]
    public string? SenderEmail { get; set; }

    [Required]
    [JsonPropertyName("receiverEmail")]
    public string? ReceiverEmail { get; set; }

    [Required]
    [JsonPropertyName("includePageNumbers")]
    public bool? IncludePageNumbers { get; set; }
}
