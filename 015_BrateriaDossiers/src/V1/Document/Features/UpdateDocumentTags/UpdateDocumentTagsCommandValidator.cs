/*
 * Validates an UpdateDocumentTagsCommand by handing its Document to the DTO validator. This
 * happens only when Document is non-null, so a command with a null Document passes this validator
 * without any failure.
 */
using FluentValidation;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentTags;

internal sealed class UpdateDocumentTagsCommandValidator : AbstractValidator<UpdateDocumentTagsCommand>
{
    public UpdateDocumentTagsCommandValidator(IDocumentRepository documentRepository)
    {
        When(command => command.Document != null, () =>
        {
            RuleFor(command => command.Document).SetValidator(new UpdateDocumentTagsRequestDtoValidator(documentRepository));
        });
    }
}
