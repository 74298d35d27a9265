using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

/// <summary>
/// Ответ на получение рабочего процесса для распаковки документов по идентификатору
/// </summary>
public record GetUnpackDocumentsWorkflowResponseDto
{
	/// <summary>
	/// Идентификатор рабочего процесса
	/// </summary>
	[Required, JsonPropertyName("id")]
    public Guid? Id { get; set; }
	
	/// <summary>
	/// Название рабочего процесса
	/// </summary>
	[Required, JsonPropertyName("name")]
    public string? Name { get; set; }
	
	/// <summary>
	/// Идентификатор проекта
	/// </summary>
	[Required, JsonPropertyName("projectId")]
	public int? ProjectId { get; set; }
    
	/// <summary>
	/// Идентификатор рабочего потока
	/// </summary>
	[Required, JsonPropertyName("workflowId")]
	public int? WorkflowId { get; set; }
    
	/// <summary>
	/// Идентификатор аккаунта
	/// </summary>
	[Required, JsonPropertyName("accountId")]
	public int? AccountId { get; set; }
	
	/// <summary>
	/// Флаг, указывающий, активен ли рабочий процесс
	/// </summary>
	[Required, JsonPropertyName("isActive")]
	public bool? IsActive { get; set; }
    
	/// <summary>
	/// Флаг, указывающий, является ли рабочий процесс системным
	/// </summary>
	[Required, JsonPropertyName("isSystem")]
	public bool? IsSystem { get; set; }
}
