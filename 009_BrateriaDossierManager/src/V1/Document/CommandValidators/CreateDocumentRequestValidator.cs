/*
 * Validates a create-document request only when DossierId is set; with no DossierId, no rule runs
 * and the request passes. Under that condition it requires a non-zero DossierId and a file that is
 * present, has a content type and has non-zero length. It then looks the dossier up by id and
 * reports a failure if none is returned.
 */
using Brateria.Common.Crosscutting.Exceptions;
using FluentValidation;
using Brateria.DossierManager.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using MediatR;
using Microsoft.AspNetCore.Http;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.DossierManager.V1.Document.CommandValidators;

internal sealed class CreateDocumentRequestValidator : AbstractValidator<CreateDocumentRequestDto>
{
    public CreateDocumentRequestValidator(ISender sender)
    {
        When(dto => dto.DossierId is not null, () =>
        {
            // Set on the whole validator while the constructor runs. With Stop, a failing rule
            // keeps later rules, including the dossier lookup, from running.
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.DossierId)
                .NotEqual(0);

            RuleFor(dto => dto.FormFile)
                .NotEmpty();

            RuleFor(dto => dto.FormFile).Custom((formFile, context) =>
            {
                if (formFile is null)
                {
                    throw new RequiredPropertyIsNullException(nameof(formFile));
                }  
                if (string.IsNullOrEmpty(formFile.ContentType))
                {
                    context.AddFailure(nameof(formFile.ContentType), "The ContentType is required.");
                }
                if (formFile.Length == 0)
                {
                    context.AddFailure(nameof(formFile.Length), "The file cannot be empty.");
                }
            });

            RuleFor(dto => dto).Custom((dto, context) =>
            {
                var getDossierByIdQuery = new GetDossierByIdQuery
                {
                    DossierId = dto.DossierId
                };

                // The synchronous Custom overload is used, so the query is waited on by blocking
                // on .Result. A null response records a failure under "dossier".
                var dossierResponseDto = sender.Send(getDossierByIdQuery).Result;

                if (dossierResponseDto == null)
                {
                    context.AddFailure("dossier", "The dossier does not exist");
                }

            });

        });
    }
}
