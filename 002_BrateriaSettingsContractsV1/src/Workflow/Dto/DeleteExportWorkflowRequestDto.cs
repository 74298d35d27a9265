/*
 * Request to delete one export workflow, named by its Guid under JSON "workflowId".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

public record DeleteExportWorkflowRequestDto
{
    [Required, JsonPropertyName("workflowId")]
    public Guid WorkflowId { get; set; }
}
