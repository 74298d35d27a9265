/*
 * Validates a rename command by passing its dossier payload to the DTO validator. The validator
 * gets the claims provider, so the existence check uses the caller's tenant. A null payload is
 * skipped here, and the handler rejects it.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.UpdateApplicantName;

using FluentValidation;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;

/// <summary>
/// Validator for <see cref="UpdateApplicantNameCommand"/>.
/// </summary>
internal sealed class UpdateApplicantNameCommandValidator : AbstractValidator<UpdateApplicantNameCommand>
{
    public UpdateApplicantNameCommandValidator(
        IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        // The .When condition keeps a null payload from reaching the nested rules.
        RuleFor(command => command.Dossier)
            .SetValidator(
                new UpdateApplicantNameRequestDtoValidator(dossierRepository, authenticatedCustomClaimsProvider))
            .When(command => command.Dossier != null);
    }
}
