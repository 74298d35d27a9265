/*
 * Checks a subset tag update: a non-empty id, a non-null tag array with no duplicates ignoring
 * case, and a subset that exists in the repository. Under class-level Stop cascading the rules run
 * in order and halt at the first failure. A null Tags array therefore fails NotNull before the
 * Custom rule can throw. No rule runs when SubsetId is absent.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Subset.CommandValidators;
internal sealed class UpdateSubsetTagsRequestDtoValidator : AbstractValidator<UpdateSubsetTagsRequestDto>
{
    public UpdateSubsetTagsRequestDtoValidator(ISubsetRepository subsetRepository)
    {
        When(dto => dto.SubsetId.HasValue, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.SubsetId).NotEqual(Guid.Empty);

            RuleFor(dto => dto.Tags).NotNull();

            RuleFor(dto => dto.Tags)
                .Custom((tags, context) =>
                {
                    if (tags is null)
                        throw new RequiredPropertyIsNullException(nameof(UpdateSubsetTagsRequestDto.Tags));

                    // Example: ["Urgent", "urgent", "Legal"] has length 3 but only 2
                    // case-insensitive distinct entries, so the duplicate failure is added.
                    var distinctCount = tags.Distinct(StringComparer.OrdinalIgnoreCase).Count();
                    if (tags.Length != distinctCount)
                    {
                        context.AddFailure(ExceptionMessages.TagsNotUniqueItems);
                    }
                });

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.SubsetId.HasValue)
                        throw new RequiredPropertyIsNullException(nameof(dto.SubsetId));

                    var existingSubset = subsetRepository.GetSubsetByIdAsync(dto.SubsetId.Value).Result;

                    if (existingSubset is null)
                        context.AddFailure(ExceptionMessages.SubsetWithIdDoesNotExist.FormatWith(dto.SubsetId.Value));
                });
        });
    }
}
