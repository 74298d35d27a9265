/*
 * Deletes an anonymize workflow by its identifier. The handler rejects a null workflow payload
 * with a warning log and an exception. Otherwise it asks the repository to delete the workflow,
 * logs the success at Information level and returns an empty response DTO.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.DeleteAnonymizeWorkflow;

internal sealed class DeleteAnonymizeWorkflowCommandHandler : IRequestHandler<DeleteAnonymizeWorkflowCommand, DeleteAnonymizeWorkflowResponseDto>
{
    private readonly IAnonymizeWorkflowRepository _anonymizeWorkflowRepository;
    private readonly ILogger<DeleteAnonymizeWorkflowCommandHandler> _logger;

    public DeleteAnonymizeWorkflowCommandHandler(IAnonymizeWorkflowRepository anonymizeWorkflowRepository, ILogger<DeleteAnonymizeWorkflowCommandHandler> logger)
    {
        _anonymizeWorkflowRepository = anonymizeWorkflowRepository;
        _logger = logger;
    }

    public async Task<DeleteAnonymizeWorkflowResponseDto> Handle(DeleteAnonymizeWorkflowCommand request, CancellationToken cancellationToken)
    {
        // Without this guard, reading WorkflowId on the next step would throw a
        // NullReferenceException instead of the domain exception.
        if (request.Workflow == null)
        {
            _logger.LogWarning("DeleteAnonymizeWorkflowCommandHandler failed: workflow details are null.");
            throw new RequiredPropertyIsNullException(nameof(request.Workflow.WorkflowId));
        }

        var workflowId = request.Workflow.WorkflowId;

        // The success message is logged only after the awaited delete finishes, so an exception
        // from the repository skips the log.
        await _anonymizeWorkflowRepository.DeleteWorkflowAsync(workflowId, cancellationToken);
        // The IsEnabled check keeps the structured log call from running when Information logging
        // is off.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Succesfully deleted workflow with id: {WorkflowId}", workflowId);
        }
        // The response carries no data; finishing without an exception is the only success signal.
        return new DeleteAnonymizeWorkflowResponseDto();
    }
}
