/*
 * Maps an export-workflow response DTO to its view model, rejecting the DTO with
 * RequiredPropertyIsNullException when any of its five fields is missing. Nothing is awaited here;
 * the filled view model is returned through ValueTask.FromResult, so callers awaiting it get the
 * result at once.
 */
using System.Threading.Tasks;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.DossierManager.Portal.Core.Settings.Creators;

[ScopedLifetime]
internal sealed class ExportWorkflowCreator : ICreator<GetExportWorkflowResponseDto, ExportWorkflowViewModel>
{
    public ValueTask<ExportWorkflowViewModel> CreateAsync(GetExportWorkflowResponseDto source)
    {
        if (!source.Id.HasValue)
            throw new RequiredPropertyIsNullException(nameof(source.Id));

        if (source.Name == null)
            throw new RequiredPropertyIsNullException(nameof(source.Name));

        if (!source.ProjectId.HasValue)
            throw new RequiredPropertyIsNullException(nameof(source.ProjectId));
        
        if (!source.WorkflowId.HasValue)
            throw new RequiredPropertyIsNullException(nameof(source.WorkflowId));

        if (!source.AccountId.HasValue)
            throw new RequiredPropertyIsNullException(nameof(source.AccountId));
        

        // Each nullable source value is unwrapped with .Value, which cannot throw here because the
        // checks above have already ruled out null.
        ExportWorkflowViewModel vm = new ExportWorkflowViewModel()
        {
            Name = source.Name,
            Id = source.Id.Value,
            ProjectId = source.ProjectId.Value,
            WorkflowId = source.WorkflowId.Value,
            AccountId = source.AccountId.Value,
        };

        return ValueTask.FromResult(vm);
    }
}
