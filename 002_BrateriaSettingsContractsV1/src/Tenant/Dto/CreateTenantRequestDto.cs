/*
 * Tenant creation request body that carries an external tenant GUID.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Tenant.Dto;

public record CreateTenantRequestDto
{
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
}
