/*
 * Body naming the identity-provider tenant and the tenant name; both are nullable so [Required]
 * can flag an omitted field.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Dto;

public record CreateVirtualTenantRequestDto
{
    [Required]
    [JsonPropertyName("idPTenantId")]
    public Guid? IdPTenantId { get; set; }

    [Required]
    [JsonPropertyName("tenantName")]
    public string? TenantName { get; set; }
}
