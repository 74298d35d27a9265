using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Command;

/// <summary>
/// Команда для удаления workflow анонимизации
/// </summary>
public record DeleteAnonymizeWorkflowCommand : IRequest<DeleteAnonymizeWorkflowResponseDto>
{
	/// <summary>
	/// Workflow для удаления
	/// </summary>
	[Required, JsonPropertyName("workflow")]
	public required DeleteAnonymizeWorkflowRequestDto Workflow { get; set; }
}
