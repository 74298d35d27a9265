/*
 * Checks a rename request that has a document id. The id must not be Guid.Empty, the name must be
 * 5 to 150 characters long and free of illegal characters, and the id must match an existing
 * document. With cascade mode Stop, rules run in declaration order and the first failing one ends
 * validation, so the repository lookup runs only after the cheaper checks pass.
 */
using Microsoft.Extensions.Logging;
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentFileName;

internal sealed class UpdateDocumentFileNameRequestDtoValidator : AbstractValidator<UpdateDocumentFileNameRequestDto>
{
    public UpdateDocumentFileNameRequestDtoValidator(IDocumentRepository documentRepository)
    {
        When(dto => dto.DocumentId is not null, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.DocumentId).NotEqual(Guid.Empty);
            // The FluentValidation length rules pass a null FileName, and the character check
            // skips null too, so a missing name gets past this validator and the handler throws
            // for it.
            RuleFor(dto => dto.FileName).MinimumLength(5);
            RuleFor(dto => dto.FileName).MaximumLength(150);
            RuleFor(dto => dto).Custom((dto, context)  =>
            {
                if (dto.FileName != null && dto.FileName.IndexOfAny(IllegalCharacterConstants.IllegalFileNameChars) >= 0)
                {
                    context.AddFailure(IllegalCharacterConstants.IllegalCharactersMessage);
                }
            });
            RuleFor(dto => dto).Custom((dto, context) =>
            {
                if (dto.DocumentId == null)
                {
                    throw new RequiredPropertyIsNullException("DocumentId");
                }
                var document = documentRepository.GetDocumentByIdAsync(dto.DocumentId.Value).Result;
                if (document is null)
                {
                    context.AddFailure(ExceptionMessages.DocumentWithIdDoesNotExist.FormatWith(dto.DocumentId.Value));
                }
            });
        });
    }
}
