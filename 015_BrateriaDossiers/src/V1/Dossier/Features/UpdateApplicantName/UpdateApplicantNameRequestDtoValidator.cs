/*
 * Checks a rename request: the id must be non-zero and the name at most 255 characters. Then it
 * checks that the dossier exists in the caller's tenant, which comes from the claims.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.UpdateApplicantName;

using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

/// <summary>
/// Validator for <see cref="UpdateApplicantNameRequestDto"/>.
/// </summary>
internal sealed class UpdateApplicantNameRequestDtoValidator : AbstractValidator<UpdateApplicantNameRequestDto>
{
    public UpdateApplicantNameRequestDtoValidator(
        IDossierRepository dossierRepository,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        // Every rule is inside this condition, so a request with no DossierId passes here and is
        // rejected by the handler instead.
        When(dto => dto.DossierId.HasValue, () =>
        {
            // Stop ends the checks at the first failure. A zero id or a 256-character name means
            // the repository is never queried.
            ClassLevelCascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.DossierId)
                .NotEqual(0);

            // A null ApplicantName passes MaximumLength; the handler rejects null itself.
            RuleFor(dto => dto.ApplicantName)
                .MaximumLength(255);

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.DossierId.HasValue)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }

                    // The tenant comes from the claims, matching the lookup the handler makes, so
                    // validation and update look in the same tenant.
                    var userCustomClaims = authenticatedCustomClaimsProvider.GetUserClaims();
                    // A missing tenant claim is reported as "dossier does not exist", not thrown.
                    // This is unlike the handler, which just returns.
                    if (!userCustomClaims.VirtualTenantId.HasValue)
                    {
                        context.AddFailure(ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                        return;
                    }

                    // .Result waits on the async lookup synchronously, because Custom takes a
                    // synchronous delegate.
                    var dossierExists = dossierRepository.GetDossierByIdAsync(
                        userCustomClaims.VirtualTenantId.Value,
                        dto.DossierId.Value).Result != null;
                    if (!dossierExists)
                    {
                        context.AddFailure(ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                    }
                });
        });
    }
}
