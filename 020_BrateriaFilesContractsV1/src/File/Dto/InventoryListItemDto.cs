/*
 * Describes one entry of an inventory list as a sealed record whose JSON member names are fixed by
 * JsonPropertyName, so renaming a C# property does not change the wire format. Nearly every
 * property is nullable and marked Required, which lets DataAnnotations validation report a member
 * missing from the payload instead of quietly accepting a default value. Only RefusalGrounds and
 * IsFailure may be left out.
 */
namespace Brateria.Files.Contracts.V1.File.Dto;

using Document.Enums;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

public sealed record InventoryListItemDto
{
    /// <summary>
    /// For string properties Required also rejects an empty string, because AllowEmptyStrings is
    /// false by default.
    /// </summary>
    [Required]
    [JsonPropertyName("originalFileName")]
    public string? OriginalFileName { get; set; }

    [Required]
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [Required]
    [JsonPropertyName("isAttachment")]
    public bool? IsAttachment { get; set; }

    /// <summary>
    /// For arrays Required only checks for null, so an empty tags array still passes validation.
    /// </summary>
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
    /// As a non-nullable bool, IsFinished falls back to false when the JSON omits it, so Required
    /// can never reject it; the same holds for IsRemoved.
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

    [JsonPropertyName("refusalGrounds")]
    public string[]? RefusalGrounds { get; set; }

    [Required]
    [JsonPropertyName("subsets")]
    public string[]? Subsets { get; set; }

    [Required]
    [JsonPropertyName("documentState")]
    public DocumentState? DocumentState { get; set; }

    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }

    [Required]
    [JsonPropertyName("duplicateCount")]
    public int? DuplicateCount { get; set; }

    [JsonPropertyName("isFailure")]
    public bool? IsFailure { get; set; }

    [Required]
    [JsonPropertyName("isDeduplicated")]
    public bool? IsDeduplicated { get; set; }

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
