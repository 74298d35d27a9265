/*
 * Validates the DTO of a user-status update only when it has a DossierId; with none, no rule runs.
 * Rules stop at the first failure. They check for a nonzero id, a non-empty UserStatusKey, and an
 * end date not before today's UTC date when one is given. Last, they check that the dossier exists
 * in the caller's tenant.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateUserStatus;

/// <summary>
/// Validates the <see cref="UpdateUserStatusRequestDto" /> type.
/// </summary>
/// <seealso cref="AbstractValidator{TQuery}" />
internal sealed class UpdateUserStatusRequestDtoValidator : AbstractValidator<UpdateUserStatusRequestDto>
{
    public UpdateUserStatusRequestDtoValidator(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ITimestampProvider timestampProvider)
    {
        When(dto => dto.DossierId.HasValue, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;
            
            RuleFor(dto => dto.DossierId)
                .NotEqual(0);
            // Guid.Empty is the only key rejected; whether the key names a known status is not
            // checked here.
            RuleFor(dto => dto.UserStatusKey)
                .NotEqual(Guid.Empty);

            When(dto => dto.UserStatusEndDate.HasValue, () => 
            {
                // Taken once, when the constructor runs, so later validations by the same instance
                // compare against that day.
                var today = timestampProvider.UtcNow.Date;
                // The comparison is inclusive: an end date equal to today passes, unlike the
                // strictly later deadline rule. The nested When skips a null end date entirely.
                RuleFor(dto => dto.UserStatusEndDate)
                    .GreaterThanOrEqualTo(new DateOnly(today.Year, today.Month, today.Day));
            });
            
            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.DossierId.HasValue)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }
                    
                    var userClaims = authenticatedCustomClaimsProvider.GetUserClaims();

                    // A missing tenant yields the same not-found failure as a missing dossier,
                    // without querying the repository.
                    if (!userClaims.VirtualTenantId.HasValue)
                    {
                        context.AddFailure(
                            ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                        return;
                    }

                    // Uses the existence check rather than loading the dossier, and blocks on its
                    // Result inside the synchronous Custom delegate.
                    if (!dossierRepository.DossierExistsAsync(userClaims.VirtualTenantId.Value, dto.DossierId.Value)
                            .Result)
                    {
                        context.AddFailure(
                            ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                    }
                });
        });
    }
}
