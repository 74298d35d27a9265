/*
 * Carries the body of a document metadata update, with every property init-only and bound to a
 * camelCase JSON name. The document, dossier and tenant identifiers are nullable and marked
 * [Required], so DataAnnotations validation rejects a request that omits any of them instead of
 * accepting a default Guid or zero. All other values are optional, and most are nullable, so an
 * absent key stays null rather than taking a default.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

/// <summary>
/// Updates the document values.
/// </summary>
public record UpdateDocumentMetadataRequestDto
{
    /// <summary>
    /// The document Id of the document to update.
    /// </summary>
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; init; }

    /// <summary>
    /// The dossier in which the Id exists.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; init; }

    /// <summary>
    /// The external tenant id used.
    /// </summary>
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; init; }

    [JsonPropertyName("creationDate")]
    public DateTime? CreationDate { get; init; }

    [JsonPropertyName("dateLastModified")]
    public DateTime? DateLastModified { get; init; }

    [JsonPropertyName("originalFileCreatedBy")]
    public string? OriginalFileCreatedBy { get; init; }

    [JsonPropertyName("documentTags")]
    public string? DocumentTags { get; init; }

    [JsonPropertyName("pageCountStart")]
    public int? PageCountStart { get; init; }

    [JsonPropertyName("isPublic")]
    public bool? IsPublic { get; init; }

    [JsonPropertyName("pageCountEnd")]
    public int? PageCountEnd { get; init; }

    [JsonPropertyName("comment")]
    public string? Comment { get; init; }

    [JsonPropertyName("fileName")]
    public string? FileName { get; init; }

    /// <summary>
    /// This property is neither nullable nor [Required], so an omitted documentState key
    /// deserializes to the enum's default value rather than null.
    /// </summary>
    [JsonPropertyName("documentState")]
    public DocumentState DocumentState { get; init; }

    [JsonPropertyName("refusalGrounds")]
    public string? RefusalGrounds { get; init; }

    [Required]
    [JsonPropertyName("calleeAction")]
    public ActionType CalleeAction { get; init; }

    /// <summary>
    /// An absent pageComments key keeps this empty-array initializer, but an explicit JSON null
    /// replaces it with null, so readers still need a null check.
    /// </summary>
    [JsonPropertyName("pageComments")]
    public PageCommentDto[]? PageComments { get; init; } = [];

    /// <summary>
    /// Both flags are false when omitted; DetachChildren's initializer only states that default
    /// explicitly.
    /// </summary>
    [JsonPropertyName("isRemoved")]
    public bool IsRemoved { get; init; }

    [JsonPropertyName("detachChildren")]
    public bool DetachChildren { get; init; } = false;

    [JsonPropertyName("commentFromRemoving")]
    public string? CommentFromRemoving { get; init; }

    [JsonPropertyName("refusalGroundsFromRemoving")]
    public string? RefusalGroundsFromRemoving { get; init; }
}
