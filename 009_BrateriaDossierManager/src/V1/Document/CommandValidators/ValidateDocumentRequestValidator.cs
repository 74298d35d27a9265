/*
 * Requires a validate-documents request to list at least one document id, to have a DossierId
 * above zero and to carry a GroupId other than Guid.Empty.
 */
using FluentValidation;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.V1.Document.CommandValidators;

public class ValidateDocumentRequestValidator : AbstractValidator<ValidateDocumentsRequestDto>
{
    public ValidateDocumentRequestValidator()
    {
        RuleFor(dto => dto.DocumentIds)
            .NotEmpty();
        RuleFor(dto => dto.DossierId)
            .GreaterThan(0);
        RuleFor(dto => dto.GroupId)
            .NotEqual(Guid.Empty);
    }
}
