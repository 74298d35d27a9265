using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Command;

/// <summary>
/// Команда создания рабочего процесса экспорта
/// </summary>
public record CreateExportWorkflowCommand : IRequest<CreateExportWorkflowResponseDto>
{
	/// <summary>
	/// Рабочий процесс для создания экспорта
	/// </summary>
	[Required, JsonPropertyName("workflow")]
	public required CreateExportWorkflowRequestDto Workflow { get; set; }
}
