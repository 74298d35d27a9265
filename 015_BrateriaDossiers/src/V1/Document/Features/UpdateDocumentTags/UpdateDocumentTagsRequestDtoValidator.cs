/*
 * Validates a tag update request, but only when it carries a DocumentId. A request without one
 * skips every rule here and passes. The rules check that the id is not Guid.Empty, that tags are
 * present and unique ignoring case, and that the document exists in the repository.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Document.Features.UpdateDocumentTags;

internal sealed class UpdateDocumentTagsRequestDtoValidator : AbstractValidator<UpdateDocumentTagsRequestDto>
{
    public UpdateDocumentTagsRequestDtoValidator(IDocumentRepository documentRepository)
    {
        When(dto => dto.DocumentId.HasValue, () =>
        {
            // Stop mode skips the remaining rules after the first one that fails, so the
            // repository lookup runs only when the earlier checks pass.
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.DocumentId).NotEqual(Guid.Empty);
            RuleFor(dto => dto.Tags).NotNull();
            RuleFor(dto => dto.Tags).Custom((tags, context) =>
            {
                if (tags is null)
                {
                    throw new RequiredPropertyIsNullException(nameof(UpdateDocumentTagsRequestDto.Tags));
                }

                // For example, ["a", "A", "b"] gives 2 distinct tags against a length of 3, which
                // adds a TagsNotUniqueItems failure.
                var uniqueTags = tags.Distinct(StringComparer.OrdinalIgnoreCase).Count();

                if (tags.Length != uniqueTags)
                {
                    context.AddFailure(ExceptionMessages.TagsNotUniqueItems);
                }
            });

            RuleFor(dto => dto).Custom((dto, context) =>
            {
                if (!dto.DocumentId.HasValue)
                {
                    throw new RequiredPropertyIsNullException(nameof(dto.DocumentId));
                }

                // Custom takes a synchronous delegate, so this blocks on the lookup task's Result.
                var document = documentRepository.GetDocumentByIdAsync(dto.DocumentId.Value).Result;

                if (document is null)
                {
                    context.AddFailure(ExceptionMessages.DocumentWithIdDoesNotExist.FormatWith(dto.DocumentId.Value));
                }
            });
        });
    }
}
