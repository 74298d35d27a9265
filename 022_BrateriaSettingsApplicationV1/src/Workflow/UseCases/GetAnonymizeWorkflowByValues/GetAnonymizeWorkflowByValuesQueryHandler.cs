/*
 * Looks up a single anonymize workflow by four identifying values: workflow, project, account and
 * external tenant. Each value is required, and a missing one raises
 * RequiredPropertyIsNullException naming that value. The repository lookup is passed the unwrapped
 * values in that same order. A found entity is turned into the response DTO through the injected
 * creator. When nothing matches, the handler returns null instead of throwing, so callers must
 * handle a null result.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Common.Crosscutting.Primitives;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.GetAnonymizeWorkflowByValues;

internal sealed class GetAnonymizeWorkflowByValuesQueryHandler : IRequestHandler<GetAnonymizeWorkflowByValuesQuery, GetAnonymizeWorkflowResponseDto>
{
    private readonly IAnonymizeWorkflowRepository _anonymizeWorkflowRepository;
    /// <summary>
    /// Maps an AnonymizeWorkflow entity to the response DTO asynchronously. The mapping is
    /// injected, so this handler does not depend on how the DTO is built.
    /// </summary>
    private readonly ICreator<AnonymizeWorkflow, GetAnonymizeWorkflowResponseDto> _anonymizeWorkflowResponseDtoCreator;

    public GetAnonymizeWorkflowByValuesQueryHandler(IAnonymizeWorkflowRepository anonymizeWorkflowRepository,
        ICreator<AnonymizeWorkflow, GetAnonymizeWorkflowResponseDto> anonymizeWorkflowResponseDtoCreator)        
    {
        _anonymizeWorkflowRepository = anonymizeWorkflowRepository;
        _anonymizeWorkflowResponseDtoCreator = anonymizeWorkflowResponseDtoCreator;
    }

    public async Task<GetAnonymizeWorkflowResponseDto> Handle(GetAnonymizeWorkflowByValuesQuery request, CancellationToken cancellationToken)
    {
        // The checks run in the order WorkflowId, ProjectId, AccountId, ExternalTenantId, so only
        // the first missing value is reported.
        if (!request.WorkflowId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.WorkflowId));
        }

        if (!request.ProjectId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.ProjectId));
        }

        if (!request.AccountId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.AccountId));
        }

        if (!request.ExternalTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.ExternalTenantId));
        }

        AnonymizeWorkflow workflow = await _anonymizeWorkflowRepository.FindByValues(
            request.WorkflowId.Value,
            request.ProjectId.Value,
            request.AccountId.Value,
            request.ExternalTenantId.Value,
            cancellationToken);

        // A missing workflow is a normal outcome here: null goes back to the caller and the
        // creator is never called.
        if (workflow == null)
        {
            return null;
        }

        return await _anonymizeWorkflowResponseDtoCreator.CreateAsync(workflow);
    }
}
