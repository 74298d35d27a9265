using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto {
  /// <summary>
  /// Get document response
  /// </summary>
  public record GetDocumentResponseDto {
    /// <summary>
    /// The id of document
    /// </summary>
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
    /// <summary>
    /// The id of this document in this dossier
    /// </summary>
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }

    /// <summary>
    /// Name of the file
    /// </summary>
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; }

    /// <summary>
    /// Indicator of the state the file is in
    /// </summary>
    [Required]
    [JsonPropertyName("state")]
    public DocumentState? State { get; set; }

    /// <summary>
    /// Names of subsets
    /// </summary>
    [JsonPropertyName("subsetNames")]
    public string[]? SubsetNames { get; set; }

    /// <summary>
    /// Comment on document
    /// </summary>
    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// Tags on document
    /// </summary>
    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; }

    /// <summary>
    /// The document is a duplicate. The document will no longer be in the dossier, because it was removed during antivirus scan
    /// </summary>
    [JsonPropertyName("isDuplicate")]
    public bool? IsDuplicate { get; set; }

    /// <summary>
    /// Indicator of the original file extension. Only set if the state is Failed
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("originalFileExtension")]
    public string OriginalFileExtension { get; set; }

    /// <summary>
    /// Original creation date of the file
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("originalFileCreationDate")]
    public System.DateTime? OriginalFileCreationDate { get; set; }

    /// <summary>
    /// UploadedAt date of the file
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("uploadedAt")]
    public System.DateTime? UploadedAt { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("level")]
    public int? Level { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("path")]
    public string Path { get; set; }

    /// <summary>
    /// This is null when the JSON omits the property or sends null.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("parentDocumentId")]
    public Guid? ParentDocumentId { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("isRemoved")]
    public bool? IsRemoved { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("isUnpacked")]
    public bool? IsUnpacked { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("systemNote")]
    public string SystemNote { get; set; }

    /// <summary>
    /// A bool can never be null, so [Required] always passes here; a missing JSON property
    /// deserializes as false.
    /// </summary>
    [Required]
    [System.Text.Json.Serialization.JsonPropertyName("hasEmailCluster")]
    public bool HasEmailCluster { get; set; }

    /// <summary>
    /// This is nullable, so null, false and true are three distinct states for callers to handle.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("hasSimilars")]
    public bool? HasSimilars { get; set; }

    /// <summary>
    /// This is null when no score is sent, which is not the same as a score of 0.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("similarityScore")]
    public double? SimilarityScore { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("similarityGroupId")]
    public Guid? SimilarityGroupId { get; set; }

    /// <summary>
    /// This flag is not nullable, so when the JSON omits it the value is false. Absent and false
    /// then look the same, unlike the nullable flags above.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("canMove")]
    public bool CanMove { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("canRecoverAndProcess")]
    public bool CanRecoverAndProcess { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("processId")]
    public int? ProcessId { get; set; }

    /// <summary>
    /// The JSON string is deserialized into System.Uri, and a string that does not form a valid URI
    /// fails deserialization.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("manualValidationUrl")]
    public System.Uri ManualValidationUrl { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("pageCountEnd")]
    public int? PageCountEnd { get; set; }

    /// <summary>
    /// This count is not nullable, so an omitted count reads as 0.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("commentCount")]
    public int CommentCount { get; set; }

    /// <summary>
    /// This is carried as one JSON string, and the serializer does not parse or validate its
    /// content.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("metadataFields")]
    public string MetadataFields { get; set; }

    [System.Text.Json.Serialization.JsonPropertyName("hasChildren")]
    public bool HasChildren { get; set; }
  }
}
