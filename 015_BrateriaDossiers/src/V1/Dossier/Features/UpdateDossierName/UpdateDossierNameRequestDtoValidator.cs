/*
 * Validates the DTO of a rename only when it has a DossierId; with none, no rule runs. Rules are
 * checked in order and stop at the first failure: a nonzero id, then a name of 3 to 255
 * characters, then a lookup of the dossier in the caller's tenant.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Dossier.Features.UpdateDossierName;

/// <summary>
/// Validates the <see cref="UpdateDossierNameRequestDto" /> type.
/// </summary>
/// <seealso cref="AbstractValidator{TQuery}" />
internal sealed class UpdateDossierNameRequestDtoValidator : AbstractValidator<UpdateDossierNameRequestDto>
{
    public UpdateDossierNameRequestDtoValidator(IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        When(dto => dto.DossierId.HasValue, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;
            
            RuleFor(dto => dto.DossierId)
                .NotEqual(0);
            // Counts characters: "ab" fails and "abc" passes. Both length rules let a null name
            // through, and the handler rejects it instead.
            RuleFor(dto => dto.DossierName)
                .MinimumLength(3);
            RuleFor(dto => dto.DossierName)
                .MaximumLength(255);

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    // The enclosing When already requires a DossierId, so this throw does not fire
                    // there; it guards the Value reads below.
                    if (!dto.DossierId.HasValue)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }

                    var userClaims = authenticatedCustomClaimsProvider.GetUserClaims();

                    // A missing tenant reports the same not-found message as a missing dossier.
                    if (!userClaims.VirtualTenantId.HasValue)
                    {
                        context.AddFailure(
                            ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                        return;
                    }

                    // Result blocks on the asynchronous load, since Custom takes a synchronous
                    // delegate. The whole dossier is fetched only to test it for null.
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
