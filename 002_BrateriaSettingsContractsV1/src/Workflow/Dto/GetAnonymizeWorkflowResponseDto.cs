/*
 * Describes one anonymize workflow: its Guid id, its name, and the project, workflow and account
 * integers it belongs to, each under a camelCase JSON name. The integer workflowId is a separate
 * value from the Guid id.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

public record GetAnonymizeWorkflowResponseDto
{
    [Required, JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [Required, JsonPropertyName("name")]
    public string? Name { get; set; }

    [Required, JsonPropertyName("projectId")]
    public int? ProjectId { get; set; }

    [Required, JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }

    [Required, JsonPropertyName("accountId")]
    public int? AccountId { get; set; }
}
