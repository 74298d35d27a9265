/*
 * Rejects a document-file query unless DocumentId is a non-empty Guid and FileType is present and
 * one of the enum's defined members; a number outside the enum fails IsInEnum.
 */
using FluentValidation;
using Brateria.DossierManager.Contracts.V1.Document.Query;

namespace Brateria.DossierManager.V1.Document.QueryValidators;

internal sealed class GetFileByDocumentIdAndFileTypeQueryValidator : AbstractValidator<GetDocumentFileQuery?>
{
    public GetFileByDocumentIdAndFileTypeQueryValidator()
    {
        RuleFor(query => query.DocumentId)
            .NotEmpty()
            .NotEqual(Guid.Empty);
        
        RuleFor(query => query.FileType)
            .NotNull()
            .IsInEnum();
    }
}
