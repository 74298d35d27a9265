/*
 * Maps a stored export workflow entity to its response DTO, copying the same five fields as the
 * anonymize creator; nothing is awaited, so ValueTask.FromResult returns an already completed
 * value.
 */
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.Creators;

internal sealed class ExportWorkflowResponseDtoCreator : ICreator<ExportWorkflow, GetExportWorkflowResponseDto>
{
    public ValueTask<GetExportWorkflowResponseDto> CreateAsync(ExportWorkflow source)
    {
        return ValueTask.FromResult(new GetExportWorkflowResponseDto
        {
            Id = source.Id,
            Name = source.Name,
            ProjectId = source.ProjectId,
            WorkflowId = source.WorkflowId,
            AccountId = source.AccountId
        });
    }
}
