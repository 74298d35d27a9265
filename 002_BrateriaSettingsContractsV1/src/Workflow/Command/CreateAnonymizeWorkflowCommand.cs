using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Command;

/// <summary>
/// Команда создания рабочего процесса анонимизации
/// </summary>
public record CreateAnonymizeWorkflowCommand : IRequest<CreateAnonymizeWorkflowResponseDto>
{
	/// <summary>
	/// Рабочий процесс для создания анонимизации
	/// </summary>
	[Required, JsonPropertyName("workflow")]
	public required CreateAnonymizeWorkflowRequestDto Workflow { get; set; }
}
