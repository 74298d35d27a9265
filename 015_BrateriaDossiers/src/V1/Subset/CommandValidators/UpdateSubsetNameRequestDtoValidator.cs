/*
 * Checks a subset rename: a non-empty id, a name of 5 to 255 characters, an existing subset, and a
 * name no other subset in the same dossier already uses, ignoring case. The rules run in order
 * under class-level Stop cascading, so both repository reads happen only after the cheaper checks
 * pass. Without a SubsetId nothing is checked.
 */
using FluentValidation;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Resources;

namespace Brateria.Dossiers.V1.Subset.CommandValidators;
internal sealed class UpdateSubsetNameRequestDtoValidator : AbstractValidator<UpdateSubsetNameRequestDto>
{
    public UpdateSubsetNameRequestDtoValidator(ISubsetRepository subsetRepository)
    {
        When(dto => dto.SubsetId.HasValue, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;

            RuleFor(dto => dto.SubsetId).NotEqual(Guid.Empty);

            // Example: "Plan" has 4 characters and fails here, so with Stop the later rules do not
            // run.
            RuleFor(dto => dto.SubsetName).MinimumLength(5);
            RuleFor(dto => dto.SubsetName).MaximumLength(255);

            RuleFor(dto => dto)
                .Custom((dto, context) =>
                {
                    if (!dto.SubsetId.HasValue)
                        throw new RequiredPropertyIsNullException(nameof(dto.SubsetId));

                    var existingSubset = subsetRepository.GetSubsetByIdAsync(dto.SubsetId.Value).Result;

                    if (existingSubset is null)
                    {
                        context.AddFailure(ExceptionMessages.SubsetWithIdDoesNotExist.FormatWith(dto.SubsetId.Value));
                        // Returning here is needed because the dossier lookup below reads
                        // existingSubset.DossierId.
                        return;
                    }

                    // Case-insensitive name uniqueness within the subset's dossier.
                    var subsetsInDossier = subsetRepository.GetSubsetsByDossierIdAsync(existingSubset.DossierId).Result;
                    // The subset being renamed is left out, so sending its current name, in any
                    // casing, passes.
                    var otherNames = subsetsInDossier
                        .Where(s => s.Id != existingSubset.Id)
                        .Select(s => s.Name)
                        .ToArray();

                    // Example: other names ["Draft", "Final"] and a requested "FINAL" add the
                    // uniqueness failure.
                    if (otherNames.Contains(dto.SubsetName, StringComparer.OrdinalIgnoreCase))
                    {
                        context.AddFailure(ExceptionMessages.SubsetNameMustBeUniqueWithinDossier.FormatWith(dto.SubsetName));
                    }
                });
        });
    }
}
