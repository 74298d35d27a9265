/*
 * Checks a removal request before it is handled. The id must be non-zero and the tenant must not
 * be the empty Guid, and only then does it check that the dossier exists.
 */
namespace Brateria.Dossiers.V1.Dossier.Features.MarkAsRemoved;

using System;
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

/// <summary>
/// Validator for <see cref="MarkAsRemovedRequestDto"/>.
/// </summary>
internal sealed class MarkAsRemovedRequestDtoValidator : AbstractValidator<MarkAsRemovedRequestDto>
{
    public MarkAsRemovedRequestDtoValidator(IDossierRepository dossierRepository)
    {
        // Every rule sits inside this condition, so a request with no DossierId passes here and is
        // rejected by the handler instead.
        When(dto => dto.DossierId.HasValue, () =>
        {
            // With Stop, a failing rule ends the checks. For example, DossierId 0 fails NotEqual,
            // and the repository is never queried.
            ClassLevelCascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.DossierId)
                .NotEqual(0);

            // A null VirtualTenantId passes this rule, because null is not equal to Guid.Empty.
            RuleFor(dto => dto.VirtualTenantId)
                .NotEqual(Guid.Empty);

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.DossierId.HasValue)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }

                    // This means a null tenant ends up here, and it throws an exception instead of
                    // adding a validation failure.
                    if (!dto.VirtualTenantId.HasValue)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.VirtualTenantId));
                    }

                    // .Result waits on the async lookup synchronously, because Custom takes a
                    // synchronous delegate.
                    var dossierExists = dossierRepository.GetDossierByIdAsync(dto.VirtualTenantId.Value, dto.DossierId.Value)
                        .Result != null;
                    if (!dossierExists)
                    {
                        context.AddFailure(ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                    }
                });
        });
    }
}
