namespace Brateria.Settings.Contracts.V1.Workflow.Dto;

/// <summary>
/// An empty answer: the workflow was deleted.
/// </summary>
public record DeleteExportWorkflowResponseDto;
