/*
 * Request body for adding a document beneath an existing parent document in a dossier. It carries
 * the uploaded file, its dates and author, where it came from, optional email headers, a
 * transaction id and free-text metadata strings.
 */
using Brateria.DossierManager.Contracts.V1.Document.Enums;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public record CreateChildDocumentRequestDto
{
    /// <summary>
    /// A nullable int with [Required] fails validation when the value is absent, rather than
    /// quietly binding to zero.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("parentId")]
    public Guid? ParentId { get; set; }

    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    [JsonPropertyName("formFile")]
    public IFormFile? FormFile { get; set; }

    [JsonPropertyName("creationDate")]
    public DateTime? CreationDate { get; set; }

    [JsonPropertyName("dateLastModified")]
    public DateTime? DateLastModified{ get; set; }

    [JsonPropertyName("originalFileCreatedBy")]
    public string? OriginalFileCreatedBy { get; set; }

    /// <summary>
    /// Source is a non-nullable enum, so [Required] cannot catch an omitted value; it falls back to
    /// the enum's default.
    /// </summary>
    [Required]
    [JsonPropertyName("source")]
    public Source Source { get; set; }

    [JsonPropertyName("emailHeaders")]
    public EmailHeaderDto? EmailHeaders { get; set; }

    [Required]
    [JsonPropertyName("transactionId")]
    public Guid? TransactionId { get; set; }

    [JsonPropertyName("systemNote")]
    public string? SystemNote { get; set; }

    /// <summary>
    /// A missing value binds as false and still passes [Required], because bool is not nullable.
    /// </summary>
    [Required]
    [JsonPropertyName("isUnpacked")]
    public bool IsUnpacked { get; set; }

    /// <summary>
    /// The JSON key here is subSetId, while CreateDocumentRequestDto uses subsetId.
    /// </summary>
    [JsonPropertyName("subSetId")]
    public Guid? SubsetId { get; set; }

    [JsonPropertyName("processMetaData")]
    public string? ProcessMetaData { get; set; }

    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }
}
