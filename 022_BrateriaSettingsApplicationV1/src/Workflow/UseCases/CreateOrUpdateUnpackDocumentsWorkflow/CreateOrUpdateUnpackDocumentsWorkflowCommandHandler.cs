/*
 * Handles the command that creates or updates the unpack-documents workflow. It first checks that
 * the workflow payload and each required field are present, then builds the domain entity through
 * UnpackDocumentsWorkflow.Create. It hands that entity to the repository, which decides between
 * creating and updating and returns the stored Guid. The Guid is wrapped in the response DTO. The
 * matching validator checks value ranges but lets nulls through, so these null checks are what
 * reject missing fields.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.ResultPattern;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.CreateOrUpdateUnpackDocumentsWorkflow;

internal sealed class CreateOrUpdateUnpackDocumentsWorkflowCommandHandler : IRequestHandler<CreateOrUpdateUnpackDocumentsWorkflowCommand, CreateOrUpdateUnpackDocumentsWorkflowResponseDto>
{
    /// <summary>
    /// The repository used to persist the workflow and obtain its identifier.
    /// </summary>
    private readonly IUnpackDocumentsWorkflowRepository _unpackDocumentsWorkflowRepository;

    public CreateOrUpdateUnpackDocumentsWorkflowCommandHandler(IUnpackDocumentsWorkflowRepository unpackDocumentsWorkflowRepository)
    {
        _unpackDocumentsWorkflowRepository = unpackDocumentsWorkflowRepository;
    }

    public async Task<CreateOrUpdateUnpackDocumentsWorkflowResponseDto> Handle(CreateOrUpdateUnpackDocumentsWorkflowCommand request, CancellationToken cancellationToken)
    {
        // The checks run in a fixed order (Workflow, Name, AccountId, WorkflowId, ProjectId), so a
        // request missing several fields reports the first of these. The Workflow check must come
        // first because the later checks dereference it.
        if (request.Workflow == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Workflow));
        }

        if (request.Workflow.Name == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Workflow.Name));
        }

        if (!request.Workflow.AccountId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Workflow.AccountId));
        }

        if (!request.Workflow.WorkflowId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Workflow.WorkflowId));
        }

        if (!request.Workflow.ProjectId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Workflow.ProjectId));
        }

        // Create takes its arguments by position in the order name, project, workflow, account,
        // which differs from the order of the checks above. Swapping any two identifiers here
        // would still compile. The final argument is passed as the literal true.
        Result<UnpackDocumentsWorkflow> result = UnpackDocumentsWorkflow.Create(
            request.Workflow.Name,
            request.Workflow.ProjectId.Value,
            request.Workflow.WorkflowId.Value,
            request.Workflow.AccountId.Value,
            true);

        // The returned Guid is what the caller receives as Id, whether the entity was newly
        // created or already present.
        Guid unpackDocumentsWorkflowId = await _unpackDocumentsWorkflowRepository.CreateOrUpdateIfNotExistsAsync(result.Value, cancellationToken);
        
        return new CreateOrUpdateUnpackDocumentsWorkflowResponseDto
        {
            Id = unpackDocumentsWorkflowId
        };
    }
}
