/*
 * FluentValidation rules for CreateDocumentCommand. The command validator delegates to the DTO
 * validator, but only when a document is present. The DTO rules run only when a dossier id is
 * given. They reject a zero id and file names longer than 255 characters, then check that the
 * dossier exists within the caller's virtual tenant.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.CreateDocument;

internal sealed class CreateDocumentCommandValidator : AbstractValidator<CreateDocumentCommand>
{
    public CreateDocumentCommandValidator(IDossierRepository dossierRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        // A null document is left unchecked here; the handler rejects it with
        // RequiredPropertyIsNullException instead.
        When(command => command.Document != null, () =>
        {
            RuleFor(command => command.Document)
                .SetValidator(new CreateDocumentRequestDtoValidator(dossierRepository, authenticatedCustomClaimsProvider));
        });
    }
}

internal sealed class CreateDocumentRequestDtoValidator : AbstractValidator<CreateDocumentRequestDto>
{
    public CreateDocumentRequestDtoValidator(IDossierRepository dossierRepository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        // A null dossier id passes validation and is rejected later by the handler.
        When(dto => dto.DossierId != null, () =>
        {
            // Stop makes the validator skip the remaining rules after the first failing one. A
            // zero id or an overlong name therefore never triggers the repository lookup.
            ClassLevelCascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.DossierId).NotEqual(0);
            RuleFor(dto => dto.FileName).MaximumLength(255);
            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (dto.DossierId is null)
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }

                    var claims = authenticatedCustomClaimsProvider.GetUserClaims();

                    // A missing tenant claim is reported with the same message as a missing
                    // dossier.
                    if (claims.VirtualTenantId is null)
                    {
                        context.AddFailure(ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                        return;
                    }

                    // Custom runs synchronously, so the repository call is awaited by blocking on
                    // Result. The lookup uses the same tenant scope as the handler.
                    if (dossierRepository.GetDossierByIdAsync(claims.VirtualTenantId.Value, dto.DossierId.Value).Result is null)
                    {
                        context.AddFailure(ExceptionMessages.DossierWithIdDoesNotExist.FormatWith(dto.DossierId.Value));
                    }
                });
        });
    }
}
