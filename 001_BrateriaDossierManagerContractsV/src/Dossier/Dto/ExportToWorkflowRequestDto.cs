using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

/// <summary>
/// Value-type fields are nullable so that [Required] can reject an omitted field; a plain int would
/// arrive as 0 and pass. String fields marked [Required] also reject empty or whitespace-only text,
/// because empty strings are not allowed by default. MetadataFields is sent as one JSON string, not
/// a nested object, so its inner quotes must be escaped in the request body.
/// </summary>
public record ExportToWorkflowRequestDto
{
    /// <summary>
    ///     Project ID where the workflow will run
    ///     Example: 2549174
    /// </summary>
    [JsonPropertyName("projectId")]
    [Required]
    public int? ProjectId { get; set; }

    /// <summary>
    ///     Account ID in Workflow Tower
    ///     Example: 14762
    /// </summary>
    [JsonPropertyName("accountId")]
    [Required]
    public int? AccountId { get; set; }

    /// <summary>
    ///     Workflow ID to run
    ///     Example: 2372899
    /// </summary>
    [Required]
    [JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }

    /// <summary>
    ///     Dossier file name (e.g., "my_file.txt")
    ///     Example: "D72-1234.pdf"
    /// </summary>
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = null!;

    /// <summary>
    ///     Dossier ID in Brateria
    ///     Example: 101
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    /// <summary>
    ///     Dossier name
    ///     Example: "Investigation Case #42"
    /// </summary>
    [Required]
    [JsonPropertyName("dossierName")]
    public string DossierName { get; set; } = null!;

    /// <summary>
    ///     Case identifier
    ///     Example: "10137144"
    /// </summary>
    [Required]
    [JsonPropertyName("caseId")]
    public string CaseId { get; set; } = null!;

    /// <summary>
    ///     Number of file parts (for split ZIP files)
    ///     Returns 0 if no parts exist
    ///     Example: 2 (file has 2 additional parts beyond the main file)
    /// </summary>
    [Required]
    [JsonPropertyName("partCount")]
    public int? PartCount { get; set; }

    /// <summary>
    ///     Tenant identifier
    ///     Example: "00000000-0000-0000-0000-000000000000"
    /// </summary>
    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    /// <summary>
    ///     Total file size in bytes
    ///     Example: 5565230
    /// </summary>
    [Required]
    [JsonPropertyName("fileSize")]
    public long FileSize { get; set; }

    /// <summary>
    ///     JSON string with additional metadata used by some workflows
    ///     Example: "{"case_id":"123","deadline":"2025-03-23"}"
    /// </summary>
    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }
}
