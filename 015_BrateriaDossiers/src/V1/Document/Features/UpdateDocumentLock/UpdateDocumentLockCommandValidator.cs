/*
 * Defines the FluentValidation rules for the lock command. The command validator delegates to a
 * DTO validator that, once a DocumentId is present, rejects an empty Guid and checks through the
 * repository that the document exists. Missing fields are not reported here; the command handler
 * throws for them instead.
 */
using FluentValidation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentLock;

internal sealed class UpdateDocumentLockCommandValidator  : AbstractValidator<UpdateDocumentLockCommand>
{
    public UpdateDocumentLockCommandValidator(IDocumentRepository documentRepository)
    {
        // With a null Document no rules run, so the command passes validation.
        When(command => command.Document != null, () =>
        {
            RuleFor(command => command.Document)
                .SetValidator(new UpdateDocumentLockRequestDtoValidator(documentRepository));
        });
    }
}

internal sealed class UpdateDocumentLockRequestDtoValidator : AbstractValidator<UpdateDocumentLockRequestDto>
{
    public UpdateDocumentLockRequestDtoValidator(IDocumentRepository documentRepository)
    {
        When(dto => dto.DocumentId.HasValue, () =>
        {
            // Stops at the first failed rule, so an empty Guid is reported without a repository
            // lookup.
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.DocumentId)
                .NotEqual(Guid.Empty);

            RuleFor(dto => dto)
            .Custom((dto, context) =>
            {
                if (dto.DocumentId == null)
                {
                    throw new RequiredPropertyIsNullException(nameof(dto.DocumentId));
                }
        
                var existingDocument =  documentRepository.GetDocumentByIdAsync(dto.DocumentId.Value).Result;
                if (existingDocument is null)
                {
                    // A missing document becomes a validation failure whose message is formatted
                    // with the id.
                    context.AddFailure(ExceptionMessages.DocumentWithIdDoesNotExist.FormatWith(dto.DocumentId
                        .Value));
                }
            });
        });
    }
}
