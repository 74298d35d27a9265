/*
 * JSON request describing an export of a dossier. It sets which file variants, annotations, page
 * numbers and inventory list go in, which documents are included and in what order.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Files.Contracts.V1.Document.Enums;
using Brateria.Files.Contracts.V1.File.Dto;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

public record CreateExportRequestDto
{
    /// <summary>
    /// Each include flag is a nullable bool, so Required forces the client to send true or false
    /// explicitly rather than having an omitted flag read as false.
    /// </summary>
    [Required]
    [JsonPropertyName("includeInventoryList")]
    public bool? IncludeInventoryList { get; set; }
    
    [Required]
    [JsonPropertyName("includeOriginalFiles")]
    public bool? IncludeOriginalFiles { get; set; }
    
    [Required]
    [JsonPropertyName("includeIntermediateFiles")]
    public bool? IncludeIntermediateFiles { get; set; }
    
    [Required]
    [JsonPropertyName("includeAnonymizedFiles")]
    public bool? IncludeAnonymizedFiles { get; set; }
    
    [Required]
    [JsonPropertyName("includeAnnotation")] 
    public bool? IncludeAnnotation { get; set; }
    
    [Required]
    [JsonPropertyName("includePageNumbers")] 
    public bool? IncludePageNumbers { get; set; }
    
    /// <summary>
    /// This has no default, so it stays null when the field is omitted.
    /// </summary>
    [JsonPropertyName("selectedDocuments")]
    public IEnumerable<Guid> SelectedDocuments { get; set; }
    
    /// <summary>
    /// As a non-nullable int, a missing dossierId becomes 0 and Required cannot detect it.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")] 
    public int DossierId { get; set; }
    
    [JsonPropertyName("orderByFieldName")]
    public string? OrderByFieldName { get; set; }
    
    /// <summary>
    /// Required never fails on a non-nullable bool, so an omitted value keeps the default of true.
    /// </summary>
    [Required]
    [JsonPropertyName("sortAscending")]
    public bool SortAscending { get; set; } = true;
    
    [JsonPropertyName("annotationPosition")]
    public AnnotationPosition AnnotationPosition { get; set; }
    
    /// <summary>
    /// Inventory list column definitions keyed by string; null unless the client sends a map.
    /// </summary>
    [JsonPropertyName("columnMap")]
    public Dictionary<string, InventoryListColumnDefDto>? ColumnMap { get; set; } = null;
    
    [JsonPropertyName("fromWorkflow")]
    public bool FromWorkflow { get; set; } = false;
    
    [JsonPropertyName("blockZipParts")]
    public bool BlockZipParts { get; set; } = false;

    [JsonPropertyName("includeFilename")]
    public bool IncludeFilename { get; set; } = false;
}
