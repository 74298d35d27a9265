/*
 * MediatR command wrapping a tenant-creation request under JSON key "tenant", answered with a
 * response holding an integer tenant id.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Files.Contracts.V1.Tenant.Dto;

namespace Brateria.Files.Contracts.V1.Tenant.Command;

public record CreateTenantCommand : IRequest<CreateTenantResponseDto>
{
    [Required]
    [JsonPropertyName("tenant")]
    public CreateTenantRequestDto Tenant { get; set; }
}
