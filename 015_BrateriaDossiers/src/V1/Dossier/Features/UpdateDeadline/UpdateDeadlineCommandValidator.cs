/*
 * Checks an update-deadline command by handing its Dossier DTO to
 * UpdateDeadlineRequestDtoValidator with the same repository, claims provider and clock. The When
 * guard skips a null Dossier instead of failing it, so that case reaches the handler, which throws
 * RequiredPropertyIsNullException.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Command;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Core.Providers;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDeadline;

/// <summary>
/// Validates the <see cref="UpdateDeadlineCommand"/> type.
/// </summary>
/// <seealso cref="AbstractValidator{TQuery}" />
internal sealed class UpdateDeadlineCommandValidator : AbstractValidator<UpdateDeadlineCommand>
{
    public UpdateDeadlineCommandValidator(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, ITimestampProvider timestampProvider)
    {
        // A new DTO validator is built each time this validator is constructed, so the DTO
        // validator's clock reading is taken then too.
        RuleFor(command => command.Dossier)
            .SetValidator(new UpdateDeadlineRequestDtoValidator(dossierRepository, authenticatedCustomClaimsProvider, timestampProvider))
            .When(command => command.Dossier != null);
    }
}
