/*
 * Validates a document-creation command by passing its Document to CreateDocumentRequestValidator,
 * built with the injected ISender; a null Document skips this rule and passes.
 */
using FluentValidation;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Command;

namespace Brateria.DossierManager.V1.Document.CommandValidators;

internal sealed class CreateDocumentCommandValidator : AbstractValidator<CreateDocumentCommand>
{
    public CreateDocumentCommandValidator(ISender sender)
    {
        RuleFor(command => command.Document)
            .SetValidator(new CreateDocumentRequestValidator(sender))
            .When(command => command.Document != null);
    }
}
