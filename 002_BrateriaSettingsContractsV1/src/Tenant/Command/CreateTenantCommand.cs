/*
 * MediatR command that carries one tenant creation payload and is answered with a
 * CreateTenantResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Settings.Contracts.V1.Tenant.Dto;

namespace Brateria.Settings.Contracts.V1.Tenant.Command;

public record CreateTenantCommand : IRequest<CreateTenantResponseDto>
{
    [Required]
    [JsonPropertyName("tenant")]
    public CreateTenantRequestDto Tenant { get; set; } = null!;
}
