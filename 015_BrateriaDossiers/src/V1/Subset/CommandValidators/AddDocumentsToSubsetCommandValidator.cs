/*
 * Validates a request to add documents to a subset. The command validator passes a non-null Subset
 * DTO to the DTO validator. That validator checks the subset id and the document id list, then
 * asks the repository whether the subset exists. Its rules run only when SubsetId is set, and they
 * stop at the first failing rule, so the repository is queried only after the cheaper checks pass.
 */
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Subset.Command;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;
using FluentValidation;
using Brateria.Common.Crosscutting.Extensions;

namespace Brateria.Dossiers.V1.Subset.CommandValidators;

internal sealed class AddDocumentsToSubsetCommandValidator : AbstractValidator<AddDocumentsToSubsetCommand>
{
    public AddDocumentsToSubsetCommandValidator(
        ISubsetRepository subsetRepository)
    {
        // A null Subset adds no rules, so such a command passes this validator.
        When(command => command.Subset != null, 
            () =>
        {
            RuleFor(command => command.Subset)
                .SetValidator(new AddDocumentsToSubsetRequestDtoValidator(subsetRepository));
        });
    }
}

internal sealed class AddDocumentsToSubsetRequestDtoValidator : AbstractValidator<AddDocumentsToSubsetRequestDto>
{
    public AddDocumentsToSubsetRequestDtoValidator(ISubsetRepository subsetRepository)
    {
        // With a null SubsetId none of the rules below are added, and the DTO passes.
        When(dto => dto.SubsetId != null, () =>
        {
            // This applies to the whole validator, so once any rule fails the later ones are
            // skipped, including the repository lookup.
            ClassLevelCascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.SubsetId)
                .NotEqual(Guid.Empty);

            // An empty list fails here. A null list passes and reaches the Custom rule below,
            // which throws instead of adding a failure.
            RuleFor(dto => dto.DocumentIds)
                .Must(d => d is null || d.Count != 0);

            RuleFor(dto => dto.DocumentIds)
                .Custom((documentIds, context) => 
                {
                    if (documentIds == null) 
                    {
                        throw new RequiredPropertyIsNullException(nameof(AddDocumentsToSubsetRequestDto.DocumentIds));
                    }

                    // For [a, b, a], Count is 3 and the distinct count is 2, so the duplicate
                    // failure is added.
                    var uniqueItems = documentIds.Distinct().Count();

                    if (documentIds.Count != uniqueItems)
                    {
                        context.AddFailure(ExceptionMessages.DocumentIdsNotUniqueItems);
                    }
                });

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (dto.SubsetId == null) 
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.SubsetId));
                    }

                    // Blocks on the async lookup because Custom runs synchronously; a null result
                    // means no subset has this id.
                    var subset = subsetRepository.GetSubsetByIdAsync(dto.SubsetId.Value).Result;
                    if (subset == null)
                    {
                        context.AddFailure(ExceptionMessages.SubsetWithIdDoesNotExist.FormatWith(dto.SubsetId.Value));
                    }
                });
        });
    }
}
