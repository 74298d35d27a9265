/*
 * Request body for creating a document under a parent document in a dossier. Dossier, parent,
 * tenant, file name and hash are nullable and [Required], so an omitted field fails validation.
 * The transaction, system note, subset and metadata may be left out.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CreateChildDocumentRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("parentId")]
    public Guid? ParentId { get; set; }

    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    [Required]
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [Required]
    [JsonPropertyName("documentHash")]
    public string? DocumentHash { get; set; }

    [JsonPropertyName("transactionId")]
    public Guid? TransactionId { get; set; }

    /// <summary>
    /// This is a plain bool, so an omitted field reads as false.
    /// </summary>
    [JsonPropertyName("isUnpacked")]
    public bool IsUnpacked { get; set; }

    [JsonPropertyName("systemNote")]
    public string? SystemNote { get; set; }

    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    /// <summary>
    /// Metadata travels as one string; this record fixes no format for it.
    /// </summary>
    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }
}
