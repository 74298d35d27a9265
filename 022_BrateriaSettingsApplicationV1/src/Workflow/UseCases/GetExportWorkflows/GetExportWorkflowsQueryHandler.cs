/*
 * Lists all export workflows for one tenant as response DTOs. The tenant comes from the query's
 * TenantId, or from the authenticated user's VirtualTenantId claim when TenantId is absent. A
 * RequiredPropertyIsNullException is thrown when neither is available. The workflows found for
 * that tenant are mapped one by one through the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.GetExportWorkflows;

internal sealed class GetExportWorkflowsQueryHandler : IRequestHandler<GetExportWorkflowsQuery, IEnumerable<GetExportWorkflowResponseDto>>
{
    private readonly IExportWorkflowRepository _exportWorkflowRepository;
    private readonly ICreator<ExportWorkflow, GetExportWorkflowResponseDto> _exportWorkflowResponseDtoCreator;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;


    public GetExportWorkflowsQueryHandler(IExportWorkflowRepository exportWorkflowRepository,
        ICreator<ExportWorkflow, GetExportWorkflowResponseDto> exportWorkflowResponseDtoCreator,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _exportWorkflowRepository = exportWorkflowRepository;
        _exportWorkflowResponseDtoCreator = exportWorkflowResponseDtoCreator;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    public async Task<IEnumerable<GetExportWorkflowResponseDto>> Handle(GetExportWorkflowsQuery request, CancellationToken cancellationToken)
    {
        // Claims are read only when request.TenantId is null. The throw runs only when the claim
        // value is null as well.
        Guid tenantId = request.TenantId ?? _authenticatedCustomClaimsProvider.GetUserClaims().VirtualTenantId
            ?? throw new RequiredPropertyIsNullException("VirtualTenantId");

        IReadOnlyCollection<ExportWorkflow> workflows = await _exportWorkflowRepository.FindByExternalTenantIdAsync(tenantId, cancellationToken);

        // The list stays empty when no workflows are found, so the caller receives an empty
        // sequence.
        var result = new List<GetExportWorkflowResponseDto>();
        // Each mapping is awaited before the next one starts, so the output keeps the repository's
        // order.
        foreach (var workflow in workflows)
        {
            result.Add(await _exportWorkflowResponseDtoCreator.CreateAsync(workflow));
        }

        return result;
    }
}
