/*
 * Runs ValidateDocumentRequestValidator on the command's Documents only when Documents is set; a
 * command with null Documents passes without checks.
 */
using FluentValidation;
using Brateria.Dossiers.Contracts.V1.Document.Command;

namespace Brateria.DossierManager.V1.Document.CommandValidators
{
    internal sealed class ValidateDocumentCommandValidator : AbstractValidator<ValidateDocumentsCommand>
    {
        public ValidateDocumentCommandValidator()
        {
            RuleFor(command => command.Documents).SetValidator(new ValidateDocumentRequestValidator()).When(command => command.Documents is not null);
        }
    }
}
