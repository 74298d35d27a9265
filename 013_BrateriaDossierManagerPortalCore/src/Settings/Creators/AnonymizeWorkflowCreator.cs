/*
 * Turns an anonymize-workflow response from the settings API into the view model the portal shows,
 * after checking that every field the view model needs is present. All checks run before any
 * object is built, so a partial DTO never yields a half-filled view model. The work is
 * synchronous, and the result is wrapped in an already completed ValueTask.
 */
using System.Threading.Tasks;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Settings.ViewModels;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.DossierManager.Portal.Core.Settings.Creators;

[ScopedLifetime]
internal sealed class AnonymizeWorkflowCreator : ICreator<GetAnonymizeWorkflowResponseDto, AnonymizeWorkflowViewModel>
{
    public ValueTask<AnonymizeWorkflowViewModel> CreateAsync(GetAnonymizeWorkflowResponseDto source)
    {
        // Checks run in this order, so the first missing field is the one named: with both Id and
        // Name null, the exception names Id.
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
        

        AnonymizeWorkflowViewModel vm = new AnonymizeWorkflowViewModel()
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
