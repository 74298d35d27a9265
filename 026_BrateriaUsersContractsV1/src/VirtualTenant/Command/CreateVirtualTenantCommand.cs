/*
 * MediatR command wrapping the tenant JSON object; [Required] on the nullable wrapper lets model
 * validation reject a body without it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Command;

public record CreateVirtualTenantCommand : IRequest<CreateVirtualTenantResponseDto>
{
    [Required]
    [JsonPropertyName("tenant")]
    public CreateVirtualTenantRequestDto? Tenant { get; set; }
}
