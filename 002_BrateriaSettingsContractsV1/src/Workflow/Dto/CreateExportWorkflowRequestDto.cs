using System;
using System.ComponentModel.DataAnnotations;
using MediatR;


using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

/// <summary>
/// The IDs are nullable so that Required rejects a field missing from the JSON; a plain int would
/// bind as 0 and pass. Required also rejects a null, empty or blank Name.
/// </summary>
public record CreateExportWorkflowRequestDto
{
	/// <summary> Name </summary>
    [Required]
    [JsonPropertyName("name")]
	public string Name { get; set; }
	/// <summary> Project ID </summary>
    [Required]
    [JsonPropertyName("projectId")]
	public int? ProjectId { get; set; }
	/// <summary> Workflow ID </summary>
    [Required]
    [JsonPropertyName("workflowId")]
	public int? WorkflowId { get; set; }
	/// <summary> Account ID </summary>
    [Required]
    [JsonPropertyName("accountId")]
	public int? AccountId { get; set; }
	/// <summary> Tenant ID </summary>
    [Required]
    [JsonPropertyName("tenantId")]
	public Guid? TenantId { get; set; }
}
