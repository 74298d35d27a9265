/*
 * JSON body for starting a process export; validation rejects it when any Required member is null,
 * while caseId is optional.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

public record CreateProcessExportRequestDto
{
    /// <summary>
    /// Nullable ints let Required tell an absent value from zero: an omitted projectId stays null
    /// and fails.
    /// </summary>
    [JsonPropertyName("projectId")]
    [Required] 
    public int? ProjectId { get; set; }

    [JsonPropertyName("accountId")]
    [Required]
    public int? AccountId { get; set; }

    [Required]
    [JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }
 
    /// <summary>
    /// Required rejects empty strings by default, so an omitted fileName, left at string.Empty,
    /// fails validation.
    /// </summary>
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = string.Empty;

    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    [Required]
    [JsonPropertyName("dossierName")]
    public string? DossierName { get; set; }

    [JsonPropertyName("caseId")]
    public string? CaseId { get; set; }

    [Required]
    [JsonPropertyName("partCount")]
    public int? PartCount { get; set; }
    
    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
    
    [Required]
    [JsonPropertyName("fileSize")]
    public long FileSize { get; set; }
}
