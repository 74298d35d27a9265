/*
 * Deletes an export workflow by its identifier. A null workflow payload is logged as a warning and
 * raised as RequiredPropertyIsNullException. Otherwise the export repository deletes the workflow,
 * a success message is logged when Information level is enabled, and an empty response DTO is
 * returned.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;
using Brateria.Settings.Domain.Abstractions.Repositories;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.DeleteExportWorkflow;

internal sealed class DeleteExportWorkflowCommandHandler : IRequestHandler<DeleteExportWorkflowCommand, DeleteExportWorkflowResponseDto>
{
    private readonly IExportWorkflowRepository _exportWorkflowRepository;
    private readonly ILogger<DeleteExportWorkflowCommandHandler> _logger;

    public DeleteExportWorkflowCommandHandler(IExportWorkflowRepository exportWorkflowRepository, ILogger<DeleteExportWorkflowCommandHandler> logger)
    {
        _exportWorkflowRepository = exportWorkflowRepository;
        _logger = logger;
    }

    public async Task<DeleteExportWorkflowResponseDto> Handle(DeleteExportWorkflowCommand request, CancellationToken cancellationToken)
    {
        // This guard has to run before WorkflowId is read, because reading it from a null payload
        // would throw a NullReferenceException.
        if (request.Workflow == null)
        {
            _logger.LogWarning("DeleteExportWorkflowCommandHandler failed: workflow details are null.");
            throw new RequiredPropertyIsNullException(nameof(request.Workflow.WorkflowId));
        }

        var workflowId = request.Workflow.WorkflowId;

        // If the repository throws, the exception propagates and neither the success log nor the
        // response is produced.
        await _exportWorkflowRepository.DeleteWorkflowAsync(workflowId, cancellationToken);

        // The IsEnabled check keeps the log call from running when Information logging is off.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("Succesfully deleted workflow with id: {WorkflowId}", workflowId);
        }

        return new DeleteExportWorkflowResponseDto();
    }
}
