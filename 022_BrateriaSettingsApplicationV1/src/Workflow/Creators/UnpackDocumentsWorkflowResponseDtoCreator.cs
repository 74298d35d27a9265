/*
 * Maps a stored unpack-documents workflow entity to its response DTO. Besides the id, name,
 * project, workflow and account ids, it also copies the IsActive and IsSystem flags, which the
 * anonymize and export creators do not set.
 */
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.Creators;

internal sealed class UnpackDocumentsWorkflowResponseDtoCreator : ICreator<UnpackDocumentsWorkflow, GetUnpackDocumentsWorkflowResponseDto>
{
    public ValueTask<GetUnpackDocumentsWorkflowResponseDto> CreateAsync(UnpackDocumentsWorkflow source)
    {
        return ValueTask.FromResult(new GetUnpackDocumentsWorkflowResponseDto
        {
            Id = source.Id,
            Name = source.Name,
            ProjectId = source.ProjectId,
            WorkflowId = source.WorkflowId,
            AccountId = source.AccountId,
            IsActive = source.IsActive,
            IsSystem = source.IsSystem
        });
    }
}
