/*
 * Validates a remove command by passing its dossier payload to the DTO validator. A null payload
 * is skipped here, and the handler rejects it.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.MarkAsRemoved;

using FluentValidation;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Domain.Abstractions;

/// <summary>
/// Validator for <see cref="MarkAsRemovedCommand"/>.
/// </summary>
internal sealed class MarkAsRemovedCommandValidator : AbstractValidator<MarkAsRemovedCommand>
{
    public MarkAsRemovedCommandValidator(IDossierRepository dossierRepository)
    {
        // The nested validator is built with the same repository, so it can check that the dossier
        // exists.
        RuleFor(command => command.Dossier)
            .SetValidator(new MarkAsRemovedRequestDtoValidator(dossierRepository))
            .When(command => command.Dossier != null);
    }
}
