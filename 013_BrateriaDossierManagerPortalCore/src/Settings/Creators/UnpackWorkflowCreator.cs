/*
 * Converts an unpack-documents workflow DTO into its view model after checking that Id, Name,
 * ProjectId, WorkflowId and AccountId are all present.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.DossierManager.Portal.Core.Settings.Creators;

[ScopedLifetime]
internal sealed class UnpackWorkflowCreator : ICreator<GetUnpackDocumentsWorkflowResponseDto, UnpackWorkflowViewModel>
{
    public ValueTask<UnpackWorkflowViewModel> CreateAsync(GetUnpackDocumentsWorkflowResponseDto source)
    {
        // The checks run in this order and stop at the first null, so the exception names only the
        // first missing property even if several are absent.
        if (source.Id == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Id));
        }
        if (source.Name == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.Name));
        }
        if (source.ProjectId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.ProjectId));
        }
        if (source.WorkflowId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.WorkflowId));
        }
        if (source.AccountId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(source.AccountId));
        }

        // The checks above ensure each nullable id has a value, so .Value here cannot throw.
        return ValueTask.FromResult(new UnpackWorkflowViewModel
        {
            Name = source.Name,
            Id = source.Id.Value,
            ProjectId = source.ProjectId.Value,
            WorkflowId = source.WorkflowId.Value,
            AccountId = source.AccountId.Value
        });
    }
}
