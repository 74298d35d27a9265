/*
 * Answers a MediatR query for one export workflow, identified by its id and an external tenant id,
 * with a response DTO. Handle checks that both ids are present, loads the workflow that matches
 * them from the repository, and hands it to the injected creator for conversion. When the
 * repository finds nothing, the handler throws a KeyNotFoundException instead of passing null on
 * to the creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Contracts.V1.Workflow.Query;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.GetExportWorkflowById;

internal sealed class GetExportWorkflowByIdQueryHandler : IRequestHandler<GetExportWorkflowByIdQuery, GetExportWorkflowResponseDto>
{
    private readonly IExportWorkflowRepository _exportWorkflowRepository;
    private readonly ICreator<ExportWorkflow, GetExportWorkflowResponseDto> _exportWorkflowResponseDtoCreator;

    public GetExportWorkflowByIdQueryHandler(IExportWorkflowRepository exportWorkflowRepository,
        ICreator<ExportWorkflow, GetExportWorkflowResponseDto> exportWorkflowResponseDtoCreator)        
    {
        _exportWorkflowRepository = exportWorkflowRepository;
        _exportWorkflowResponseDtoCreator = exportWorkflowResponseDtoCreator;
    }

    public async Task<GetExportWorkflowResponseDto> Handle(GetExportWorkflowByIdQuery request, CancellationToken cancellationToken)
    {
        // Failing early on a missing id or tenant id means request.Id.Value and
        // request.ExternalTenantId.Value below are always safe to read.
        if (!request.Id.HasValue)
        {
            throw new RequiredPropertyIsNullException($"{nameof(request.Id)}");
        }

        if (!request.ExternalTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.ExternalTenantId));
        }

        // The null-coalescing throw turns an empty lookup into a KeyNotFoundException carrying
        // only the id, so workflow is non-null when CreateAsync receives it.
        ExportWorkflow workflow = await _exportWorkflowRepository.FindByIdAndExternalTenantIdAsync(request.Id.Value, request.ExternalTenantId.Value, cancellationToken)
            ?? throw new KeyNotFoundException($"Export workflow with id {request.Id.Value} was not found.");

        return await _exportWorkflowResponseDtoCreator.CreateAsync(workflow);
    }
}
