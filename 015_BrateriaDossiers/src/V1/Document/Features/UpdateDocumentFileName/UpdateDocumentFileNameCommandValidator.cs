/*
 * Checks the rename command by running the filename request DTO validator on its Document, but
 * only when Document is not null. A null Document adds no failure here and is left for the
 * handler, which throws for it.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Contracts.V1.Document.Command;
using Brateria.Dossiers.Domain.Abstractions;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentFileName;

internal sealed class UpdateDocumentFileNameCommandValidator : AbstractValidator<UpdateDocumentFileNameCommand>
{
    public UpdateDocumentFileNameCommandValidator(IDocumentRepository documentRepository)
    {
        When(command => command.Document is not null, () =>
        {
            RuleFor(command => command.Document)
                .SetValidator(new UpdateDocumentFileNameRequestDtoValidator(documentRepository));
        });
    }
}
