/*
 * Validates the DTO of a deadline update only when it carries a DossierId; without one, no rule
 * runs and the DTO passes. Rules run in order and stop at the first failure: a nonzero id, then a
 * deadline after today's UTC date, then a lookup of the dossier in the caller's tenant.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDeadline;

/// <summary>
/// Validates the <see cref="UpdateDeadlineRequestDto" /> type.
/// </summary>
/// <seealso cref="AbstractValidator{TQuery}" />
internal sealed class UpdateDeadlineRequestDtoValidator : AbstractValidator<UpdateDeadlineRequestDto>
{
    public UpdateDeadlineRequestDtoValidator(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, ITimestampProvider timestampProvider)
    {
        When(dto => dto.DossierId.HasValue, () =>
        {
            // Stop at class level means a failed id or date rule skips the repository lookup
            // below.
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.DossierId)
                .NotEqual(0);

            // The comparison is strictly greater: a deadline equal to today's UTC date fails and
            // the next day passes. The date is taken once, when the constructor runs, not at each
            // validation.
            RuleFor(dto => dto.Deadline)
                .GreaterThan(
                    DateOnly.FromDateTime(timestampProvider.UtcNow));

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.DossierId.HasValue)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }

                    var userClaims = authenticatedCustomClaimsProvider.GetUserClaims();

                    // A caller without a tenant gets the same not-found message as a missing
                    // dossier.
                    if (!userClaims.VirtualTenantId.HasValue)
                    {
                        context.AddFailure(
                            ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                        return;
                    }

                    // Result blocks on the asynchronous lookup, since Custom takes a synchronous
                    // delegate.
                    var dossierResult = dossierRepository
                        .GetDossierByIdAsync(userClaims.VirtualTenantId.Value, dto.DossierId.Value).Result;

                    if (dossierResult == null)
                    {
                        context.AddFailure(
                            ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                    }
                });
        });
    }
}
