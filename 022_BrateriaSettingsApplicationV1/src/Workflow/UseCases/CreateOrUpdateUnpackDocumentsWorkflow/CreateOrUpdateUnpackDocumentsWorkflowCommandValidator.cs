/*
 * Validates the create-or-update unpack-documents command with FluentValidation by applying a
 * nested DTO validator to its Workflow payload. The nested validator runs only when Workflow is
 * non-null, so a null payload passes here and is rejected later by the handler.
 */
using FluentValidation;
using Brateria.Settings.Contracts.V1.Workflow.Command;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.CreateOrUpdateUnpackDocumentsWorkflow;

internal sealed class CreateOrUpdateUnpackDocumentsWorkflowCommandValidator : AbstractValidator<CreateOrUpdateUnpackDocumentsWorkflowCommand>
{
    public CreateOrUpdateUnpackDocumentsWorkflowCommandValidator()
    {
        // The When condition skips the nested rules entirely when Workflow is null.
        RuleFor(command => command.Workflow)
            .SetValidator(new CreateOrUpdateUnpackDocumentsWorkflowRequestDtoValidator())
            .When(command => command.Workflow != null);
    }
}

internal sealed class CreateOrUpdateUnpackDocumentsWorkflowRequestDtoValidator : AbstractValidator<CreateOrUpdateUnpackDocumentsWorkflowRequestDto>
{
    public CreateOrUpdateUnpackDocumentsWorkflowRequestDtoValidator()
    {
        // A name of 4 characters fails and one of 5 to 255 passes. FluentValidation length rules
        // treat a null name as valid, so the handler's null check still matters.
        RuleFor(dto => dto.Name)
            .MinimumLength(5)
            .MaximumLength(255);
        // Each identifier must be at least 1, so 0 or a negative value fails. A null value is not
        // rejected by these comparison rules.
        RuleFor(dto => dto.AccountId)
            .GreaterThan(0);
        RuleFor(dto => dto.ProjectId)
            .GreaterThan(0);
        RuleFor(dto => dto.WorkflowId)
            .GreaterThan(0);
    }
}
