/*
 * Handles the create command for an export workflow in the same steps as the anonymize handler.
 * Required fields are checked and the external tenant id is resolved to a stored tenant.
 * ExportWorkflow.Create then builds the entity, and the repository saves it and returns its key.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.CreateExportWorkflow;

/// <summary>
/// Stores an export workflow for the tenant named by its external id.
/// </summary>
internal sealed class CreateExportWorkflowCommandHandler(
    IExportWorkflowRepository exportWorkflowRepository,
    ITenantRepository tenantRepository)
    : IRequestHandler<CreateExportWorkflowCommand, CreateExportWorkflowResponseDto>
{
    public async Task<CreateExportWorkflowResponseDto> Handle(CreateExportWorkflowCommand request, CancellationToken cancellationToken)
    {
        // A missing workflow body throws before any field check, since the command validator only
        // looks inside a workflow that is present.
        var workflow = request.Workflow ?? throw new RequiredPropertyIsNullException(nameof(request.Workflow));

        // Each missing value raises RequiredPropertyIsNullException with that field's name, and
        // the first gap in this order is the one reported.
        if (workflow.Name == null) throw new RequiredPropertyIsNullException(nameof(workflow.Name));
        if (!workflow.ProjectId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.ProjectId));
        if (!workflow.WorkflowId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.WorkflowId));
        if (!workflow.AccountId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.AccountId));
        if (!workflow.TenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.TenantId));

        // Only the external id is known here; the lookup gives the tenant whose Id the entity
        // stores.
        var tenant = await tenantRepository.FindByExternalIdAsync(workflow.TenantId.Value, cancellationToken);

        var result = ExportWorkflow.Create(
            workflow.Name,
            workflow.ProjectId.Value,
            workflow.WorkflowId.Value,
            workflow.AccountId.Value,
            tenantId: tenant!.Id);

        var id = await exportWorkflowRepository.CreateWorkflowAsync(result.Value, cancellationToken);

        return new CreateExportWorkflowResponseDto
        {
            Id = id
        };
    }
}
