/*
 * Handles the create command for an anonymize workflow. It checks that the posted workflow and
 * each required field are present, then turns the caller's external tenant id into the stored
 * tenant key. It builds the entity through AnonymizeWorkflow.Create and saves it through the
 * repository, whose returned key goes back to the caller.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.CreateAnonymizeWorkflow;

/// <summary>
/// Stores an anonymize workflow for the tenant named by its external id.
/// </summary>
internal sealed class CreateAnonymizeWorkflowCommandHandler(
    IAnonymizeWorkflowRepository anonymizeWorkflowRepository,
    ITenantRepository tenantRepository)
    : IRequestHandler<CreateAnonymizeWorkflowCommand, CreateAnonymizeWorkflowResponseDto>
{
    public async Task<CreateAnonymizeWorkflowResponseDto> Handle(CreateAnonymizeWorkflowCommand request, CancellationToken cancellationToken)
    {
        var workflow = request.Workflow ?? throw new RequiredPropertyIsNullException(nameof(request.Workflow));

        // The checks run in this order and stop at the first gap, so a request lacking both Name
        // and TenantId reports Name.
        if (workflow.Name == null) throw new RequiredPropertyIsNullException(nameof(workflow.Name));
        if (!workflow.ProjectId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.ProjectId));
        if (!workflow.WorkflowId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.WorkflowId));
        if (!workflow.AccountId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.AccountId));
        if (!workflow.TenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(workflow.TenantId));

        // TenantId in the request is the tenant's external id, while the entity built below needs
        // the stored tenant's own Id.
        var tenant = await tenantRepository.FindByExternalIdAsync(workflow.TenantId.Value, cancellationToken);

        var result = AnonymizeWorkflow.Create(
            workflow.Name,
            workflow.ProjectId.Value,
            workflow.WorkflowId.Value,
            workflow.AccountId.Value,
            tenantId: tenant!.Id);

        // The key comes from the repository after it has saved the entity.
        var id = await anonymizeWorkflowRepository.CreateWorkflowAsync(result.Value, cancellationToken);

        return new CreateAnonymizeWorkflowResponseDto
        {
            Id = id
        };
    }
}
