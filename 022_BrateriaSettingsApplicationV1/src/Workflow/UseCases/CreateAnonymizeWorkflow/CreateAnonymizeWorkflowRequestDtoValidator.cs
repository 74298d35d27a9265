/*
 * Rejects anonymize-workflow requests with a name outside 5 to 255 characters or with an account,
 * project or workflow id that is not positive.
 */
using FluentValidation;
using Brateria.Settings.Contracts.V1.Workflow.Dto;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.CreateAnonymizeWorkflow;

internal sealed class CreateAnonymizeWorkflowRequestDtoValidator : AbstractValidator<CreateAnonymizeWorkflowRequestDto>
{
    public CreateAnonymizeWorkflowRequestDtoValidator()
    {
        // A null name still passes, because FluentValidation's length checks skip null values.
        RuleFor(dto => dto.Name)
            .MinimumLength(5)
            .MaximumLength(255);

        RuleFor(dto => dto.AccountId)
            .GreaterThan(0);

        RuleFor(dto => dto.ProjectId)
            .GreaterThan(0);

        RuleFor(dto => dto.WorkflowId)
            .GreaterThan(0);
    }
}
