/*
 * Validates a subset reference on a status update only when a subset id is sent. It rejects an
 * empty Guid, then fails when no subset with that id exists.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Subset.CommandValidators;
internal sealed class UpdateUserStatusRequestDtoValidator : AbstractValidator<UpdateUserStatusRequestDto>
{
    public UpdateUserStatusRequestDtoValidator(ISubsetRepository subsetRepository)
    {
        // A request without a SubsetId passes this validator untouched.
        When(dto => dto.SubsetId.HasValue, () =>
        {
            // Stop ends validation at the first failing rule, so an empty Guid never reaches the
            // repository lookup.
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.SubsetId).NotEqual(Guid.Empty);

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.SubsetId.HasValue)
                        throw new RequiredPropertyIsNullException(nameof(dto.SubsetId));

                    // Custom takes a synchronous delegate, so the lookup's result is waited for
                    // with .Result.
                    var existingSubset = subsetRepository.GetSubsetByIdAsync(dto.SubsetId.Value).Result;

                    // A missing subset becomes a validation failure carrying the id, not an
                    // exception.
                    if (existingSubset is null)
                        context.AddFailure(ExceptionMessages.SubsetWithIdDoesNotExist.FormatWith(dto.SubsetId.Value));
                });
        });
    }
}
