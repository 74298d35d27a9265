using FluentValidation;
using Brateria.Settings.Contracts.V1.Workflow.Command;

namespace Brateria.Settings.Application.V1.Workflow.UseCases.CreateAnonymizeWorkflow;

/// <summary>
/// The posted command is what the API validates; its workflow goes through the request validator.
/// </summary>
internal sealed class CreateAnonymizeWorkflowCommandValidator : AbstractValidator<CreateAnonymizeWorkflowCommand>
{
    public CreateAnonymizeWorkflowCommandValidator()
    {
        RuleFor(command => command.Workflow)
            .SetValidator(new CreateAnonymizeWorkflowRequestDtoValidator())
            .When(command => command.Workflow != null);
    }
}
