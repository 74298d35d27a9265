/*
 * Tenant creation response body with an integer tenant identifier under the JSON key tenantId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Tenant.Dto;

public record CreateTenantResponseDto
{
    [Required]
    [JsonPropertyName("tenantId")]
    public int? TenantId { get; set; }
}
