/*
 * Returns the tenant's integer id under JSON key "tenantId", nullable but marked Required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.Tenant.Dto;

public record CreateTenantResponseDto
{
    [Required]
    [JsonPropertyName("tenantId")]
    public int? TenantId { get; set; }
}
