/*
 * MediatR command that wraps an export workflow deletion request under the JSON key "workflow" and
 * is answered with a DeleteExportWorkflowResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Command;

public record DeleteExportWorkflowCommand : IRequest<DeleteExportWorkflowResponseDto>
{
    [Required]
    [JsonPropertyName("workflow")]
    public DeleteExportWorkflowRequestDto Workflow { get; set; } = null!;
}
