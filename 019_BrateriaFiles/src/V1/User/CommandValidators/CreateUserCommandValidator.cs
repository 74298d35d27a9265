/*
 * Applies CreateUserRequestDtoValidator to the command's User only when User is present; a null
 * User passes here and is rejected by the handler instead.
 */
using FluentValidation;
using Brateria.Files.Contracts.V1.User.Command;

namespace Brateria.Files.V1.User.CommandValidators;

internal sealed class CreateUserCommandValidator : AbstractValidator<CreateUserCommand>
{
    public CreateUserCommandValidator()
    {
        When(command => command.User is not null,
            () =>
            {
                RuleFor(command => command.User!).SetValidator(new CreateUserRequestDtoValidator());
            });
    }
}
