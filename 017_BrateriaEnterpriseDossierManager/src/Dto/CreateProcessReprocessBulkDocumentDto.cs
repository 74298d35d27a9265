/*
 * Describes one document to reprocess in a bulk request: its metadata and PDF file paths, its
 * dossier identifiers and tag data, and flags for exclusion and parent status.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Enterprise.DossierManager.Contracts.V1.Enums;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

public record CreateProcessReprocessBulkDocumentDto
{
    [Required]
    [JsonPropertyName("metaDataPath")]
    public string MetaDataPath { get; set; }

    [Required]
    [JsonPropertyName("userFileName")]
    public string UserFileName { get; set; }

    [Required]
    [JsonPropertyName("pdfFilePath")]
    public string PdfFilePath { get; set; }

    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public Guid? DossierDocumentId { get; set; }
    
    [JsonPropertyName("dossierDocumentIdInt")]
    public int? DossierDocumentIdInt { get; set; }
    
    [JsonPropertyName("dossierDocumentParentId")]
    public Guid? DossierDocumentParentId { get; set; }

    /// <summary>
    /// StringLength(200) caps tagDescription at 200 characters, and Required also rejects it when
    /// null or empty.
    /// </summary>
    [Required]
    [JsonPropertyName("tagDescription")]
    [StringLength(200)]
    public string TagDescription { get; set; }

    [JsonPropertyName("documentTags")]
    public string DocumentTags { get; set; }

    [JsonPropertyName("oldState")]
    public DocumentState? OldState { get; set; }

    /// <summary>
    /// Init-only flags can be set during deserialization or object initialization but not changed
    /// afterwards.
    /// </summary>
    [JsonPropertyName("isExcluded")]
    public bool IsExcluded { get; init; }
    
    [JsonPropertyName("isParent")]
    public bool IsParent { get; init; }
}
