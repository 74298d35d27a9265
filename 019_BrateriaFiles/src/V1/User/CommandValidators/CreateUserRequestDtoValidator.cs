/*
 * Checks that the external user and tenant ids, when present, are not their type's default value.
 * A missing id passes here and is left to the handler's null checks.
 */
using FluentValidation;
using Brateria.Files.Contracts.V1.User.Dto;

namespace Brateria.Files.V1.User.CommandValidators;

internal sealed class CreateUserRequestDtoValidator : AbstractValidator<CreateUserRequestDto>
{
    public CreateUserRequestDtoValidator()
    {
        // Each rule is registered only under its When condition, so the ! dereference inside the
        // rule never meets a null.
        When(dto => dto.ExternalUserId.HasValue, ValidateExternalUserId);
        When(dto => dto.ExternalTenantId.HasValue, ValidateExternalTenantId);
    }

    private void ValidateExternalUserId()
    {
        RuleFor(dto => dto.ExternalUserId!.Value).NotEmpty();
    }

    private void ValidateExternalTenantId()
    {
        RuleFor(dto => dto.ExternalTenantId!.Value).NotEmpty();
    }
}
