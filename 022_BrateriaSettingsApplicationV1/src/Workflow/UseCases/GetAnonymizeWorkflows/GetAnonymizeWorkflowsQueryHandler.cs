/*
 * Lists all anonymize workflows for one tenant as response DTOs. The tenant comes from the query
 * when it is given; otherwise it comes from the VirtualTenantId claim of the authenticated user.
 * When neither is available, the handler throws RequiredPropertyIsNullException. The repository
 * returns the tenant's workflows, and each one is mapped through the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.GetAnonymizeWorkflows;

internal sealed class GetAnonymizeWorkflowsQueryHandler : IRequestHandler<GetAnonymizeWorkflowsQuery, IEnumerable<GetAnonymizeWorkflowResponseDto>>
{
    private readonly IAnonymizeWorkflowRepository _anonymizeWorkflowRepository;
    /// <summary>
    /// Supplies the authenticated user's claims, which are read only when the query has no
    /// TenantId.
    /// </summary>
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICreator<AnonymizeWorkflow, GetAnonymizeWorkflowResponseDto> _anonymizeWorkflowResponseDtoCreator;

    public GetAnonymizeWorkflowsQueryHandler(IAnonymizeWorkflowRepository anonymizeWorkflowRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, 
        ICreator<AnonymizeWorkflow, GetAnonymizeWorkflowResponseDto> anonymizeWorkflowResponseDtoCreator)
    {
        _anonymizeWorkflowRepository = anonymizeWorkflowRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _anonymizeWorkflowResponseDtoCreator = anonymizeWorkflowResponseDtoCreator;
    }

    public async Task<IEnumerable<GetAnonymizeWorkflowResponseDto>> Handle(GetAnonymizeWorkflowsQuery request, CancellationToken cancellationToken)
    {
        // An explicit request.TenantId takes precedence over the claim. If both are null, the
        // second ?? throws before any repository call is made.
        Guid tenantId = request.TenantId ?? _authenticatedCustomClaimsProvider.GetUserClaims().VirtualTenantId
            ?? throw new RequiredPropertyIsNullException("VirtualTenantId");

        IReadOnlyCollection<AnonymizeWorkflow> workflows = await _anonymizeWorkflowRepository.FindByExternalTenantIdAsync(tenantId, cancellationToken);

        // When the repository returns no workflows, the result is an empty list, not null.
        List<GetAnonymizeWorkflowResponseDto> result = new();
        // Workflows are mapped one at a time, each awaited in turn. The output keeps the order the
        // repository returned them in.
        foreach (AnonymizeWorkflow workflow in workflows)
        {
            result.Add(await _anonymizeWorkflowResponseDtoCreator.CreateAsync(workflow));
        }

        return result;
    }
}
