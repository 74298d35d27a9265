/*
 * Checks the document id of an update-comment request. When an id is given, it must not be
 * Guid.Empty and must belong to an existing document; otherwise a localized failure naming the id
 * is added. With cascade mode Stop, a failed empty-id rule keeps the repository lookup from
 * running.
 */
using FluentValidation;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentComment;

internal sealed class UpdateDocumentCommentRequestDtoValidator : AbstractValidator<UpdateDocumentCommentRequestDto>
{
    public UpdateDocumentCommentRequestDtoValidator(IDocumentRepository documentRepository)
    {
        When(dto => dto.DocumentId is not null, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.DocumentId).NotEqual(Guid.Empty);
            RuleFor(dto => dto).Custom((dto, context) =>
            {
                if (dto.DocumentId == null)
                {
                    throw new RequiredPropertyIsNullException("DocumentId");
                }
                // Custom takes a synchronous delegate here, so the async lookup is waited on
                // through .Result.
                var document = documentRepository.GetDocumentByIdAsync(dto.DocumentId.Value).Result;
                if (document is null)
                {
                    context.AddFailure(ExceptionMessages.DocumentWithIdDoesNotExist.FormatWith(dto.DocumentId.Value));
                }
            });
        });
    }
}
