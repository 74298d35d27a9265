/*
 * Validates a subset-creation request. The command validator applies the DTO validator to a
 * non-null Subset. That validator checks the dossier id and the name length, then asks the
 * repository whether the dossier already has a subset with that name. Its rules run only when
 * DossierId is set, and they stop at the first failure.
 */
namespace Brateria.Dossiers.V1.Subset.CommandValidators;

using Common.Crosscutting.Exceptions;
using Common.Crosscutting.Extensions;
using Contracts.V1.Subset.Command;
using Contracts.V1.Subset.Dto;
using Domain.Abstractions;
using Domain.Entities;
using Resources;
using FluentValidation;

internal sealed class CreateSubsetCommandValidator : AbstractValidator<CreateSubsetCommand>
{
    public CreateSubsetCommandValidator(
        ISubsetRepository subsetRepository)
    {
        When(command => command.Subset != null, () =>
        {
            RuleFor(command => command.Subset)
                .SetValidator(new CreateSubsetRequestDtoValidator(subsetRepository));
        });
    }
}

internal sealed class CreateSubsetRequestDtoValidator : AbstractValidator<CreateSubsetRequestDto>
{
    public CreateSubsetRequestDtoValidator(ISubsetRepository subsetRepository)
    {
        // A null DossierId adds no rules, so such a DTO passes here.
        When(dto => dto.DossierId != null, () =>
        {
            ClassLevelCascadeMode = CascadeMode.Stop;
            RuleFor(dto => dto.DossierId)
                .NotEqual(0);

            // FluentValidation's length rules let a null name pass, so only a name that is set
            // must have 5 to 255 characters.
            RuleFor(dto => dto.SubsetName)
                .MinimumLength(5);
            RuleFor(dto => dto.SubsetName)
                .MaximumLength(255);

            RuleFor(dto => dto)
                .Custom((dto, context) => 
                {
                    if (dto.DossierId == null) 
                    {
                        throw new RequiredPropertyIsNullException(nameof(dto.DossierId));
                    }

                    IEnumerable<string> dossierNamesInTenant = subsetRepository.GetSubsetsByDossierIdAsync(dto.DossierId.Value).Result.Select(s => s.Name);

                    // The match ignores case, so "Draft" clashes with an existing "draft".
                    if (dossierNamesInTenant.Contains(dto.SubsetName, StringComparer.OrdinalIgnoreCase)) 
                    {
                        context.AddFailure(ExceptionMessages.SubsetNameMustBeUniqueWithinDossier.FormatWith(dto.SubsetName));
                    }
                });
        });
    }
}
