/*
 * Tenant creation payload with an idPTenantId Guid and a tenantName. The nullable Guid lets a
 * missing id fail validation instead of becoming Guid.Empty.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Tenant.Dto;

public record CreateTenantRequestDto
{
    [Required]
    [JsonPropertyName("idPTenantId")]
    public Guid? IdPTenantId { get; set; }

    [Required]
    [JsonPropertyName("tenantName")]
    public string TenantName { get; set; }
}
