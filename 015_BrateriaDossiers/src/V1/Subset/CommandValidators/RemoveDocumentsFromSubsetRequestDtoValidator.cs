/*
 * Checks a request to remove documents from a subset. The subset id must not be empty, the
 * document id list must be non-empty with no repeats, and the subset must exist in the repository.
 * All rules sit under one condition, so a request without SubsetId passes unchecked. Class-level
 * Stop cascading runs the rules in order and halts at the first failure.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Subset.CommandValidators;
internal sealed class RemoveDocumentsFromSubsetRequestDtoValidator : AbstractValidator<RemoveDocumentsFromSubsetRequestDto>
{
    public RemoveDocumentsFromSubsetRequestDtoValidator(ISubsetRepository subsetRepository)
    {
        When(dto => dto.SubsetId.HasValue, () =>
        {
            // With Stop, a Guid.Empty id fails the next rule and the repository is never queried.
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.SubsetId).NotEqual(Guid.Empty);

            // Null passes this rule, so a null list goes on to the Custom rule below and throws
            // rather than adding a failure.
            RuleFor(dto => dto.DocumentIds)
                .Must(docIds => docIds is null || docIds.Count > 0);

            RuleFor(dto => dto.DocumentIds)
                .Custom((documentIds, context) =>
                {
                    if (documentIds is null)
                        throw new RequiredPropertyIsNullException(nameof(RemoveDocumentsFromSubsetRequestDto.DocumentIds));

                    // Example: ids [a, b, a] give a count of 3 but only 2 distinct, so a failure
                    // is added.
                    int distinctCount = documentIds.Distinct().Count();

                    if (documentIds.Count != distinctCount)
                    {
                        context.AddFailure(ExceptionMessages.DocumentIdsNotUniqueItems);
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
