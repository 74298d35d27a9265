using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Contracts.V1.Workflow.Command;

/// <summary>
/// Команда создания или обновления рабочего процесса распаковки документов
/// </summary>
public record CreateOrUpdateUnpackDocumentsWorkflowCommand : IRequest<CreateOrUpdateUnpackDocumentsWorkflowResponseDto>
{
	/// <summary>
	/// Рабочий процесс для создания/обновления распаковки документов
	/// </summary>
	[Required, JsonPropertyName("workflow")]
	public required CreateOrUpdateUnpackDocumentsWorkflowRequestDto Workflow { get; set; }
}
