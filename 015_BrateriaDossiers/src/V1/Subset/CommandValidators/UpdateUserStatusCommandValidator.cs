/*
 * Validates an UpdateUserStatusCommand by handing its Subset payload, when non-null, to
 * UpdateUserStatusRequestDtoValidator together with the injected ISubsetRepository. A null Subset
 * adds no failure here.
 */
using FluentValidation;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Subset.CommandValidators;
internal sealed class UpdateUserStatusCommandValidator : AbstractValidator<UpdateUserStatusCommand>
{
    public UpdateUserStatusCommandValidator(ISubsetRepository dossierRepository)
    {
        When(command => command.Subset is not null, () =>
        {
            RuleFor(command => command.Subset)
                .SetValidator(new UpdateUserStatusRequestDtoValidator(dossierRepository));
        });

    }
}
