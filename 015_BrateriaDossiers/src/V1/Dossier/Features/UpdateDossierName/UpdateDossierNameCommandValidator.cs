/*
 * Checks a rename command by passing its Dossier DTO to UpdateDossierNameRequestDtoValidator. A
 * null Dossier is skipped here and left to the handler's null guard.
 */
using FluentValidation;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Core.Providers;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDossierName;

/// <summary>
/// Validates the <see cref="UpdateDossierNameCommand" /> type.
/// </summary>
/// <seealso cref="AbstractValidator{TQuery}" />
internal sealed class UpdateDossierNameCommandValidator : AbstractValidator<UpdateDossierNameCommand>
{
    public UpdateDossierNameCommandValidator(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        // The DTO validator receives the same repository and claims provider, which it uses for
        // its tenant-scoped lookup.
        RuleFor(command => command.Dossier)
            .SetValidator(new UpdateDossierNameRequestDtoValidator(dossierRepository, authenticatedCustomClaimsProvider))
            .When(command => command.Dossier != null);
    }
}
