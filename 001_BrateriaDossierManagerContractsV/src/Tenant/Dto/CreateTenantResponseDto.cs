/*
 * Response returning the externalTenantId Guid; it is nullable so that Required flags an absent
 * value.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Tenant.Dto;

public record CreateTenantResponseDto
{
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
}
