/*
 * Validates the update-user-status command by handing its Dossier payload to
 * UpdateUserStatusRequestDtoValidator, built from the repository, claims provider and timestamp
 * provider this validator receives.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateUserStatus;

internal sealed class UpdateUserStatusCommandValidator : AbstractValidator<UpdateUserStatusCommand>
{
    public UpdateUserStatusCommandValidator(IDossierRepository dossierRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, ITimestampProvider timestampProvider)
    {
        // A null Dossier skips the nested rules here; the command handler then rejects it with
        // RequiredPropertyIsNullException.
        When(command => command.Dossier != null, () =>
        {
            RuleFor(command => command.Dossier)
                .SetValidator(new UpdateUserStatusRequestDtoValidator(dossierRepository, authenticatedCustomClaimsProvider, timestampProvider));
        });
    }
}
