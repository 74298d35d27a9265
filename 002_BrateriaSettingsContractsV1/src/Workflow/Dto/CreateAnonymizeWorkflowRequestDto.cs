/*
 * JSON body for creating an anonymize workflow; every property is required.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

public record CreateAnonymizeWorkflowRequestDto
{
    /// <summary>
    /// Required also rejects an empty or whitespace-only name by default.
    /// </summary>
    [Required]
    [JsonPropertyName("name")]
    public string Name {get;set;}

    /// <summary>
    /// Nullable, so an omitted value stays null and fails Required instead of defaulting to 0.
    /// </summary>
    [Required]
    [JsonPropertyName("projectId")]
    public int? ProjectId {get;set;}    

    [Required]
    [JsonPropertyName("workflowId")]
    public int? WorkflowId {get;set;}

    [Required]
    [JsonPropertyName("accountId")]
    public int? AccountId {get;set;}

    [Required]
    [JsonPropertyName("tenantId")]
    public Guid? TenantId {get;set;}
}
