/*
 * Body naming a virtual tenant and its identity-provider tenant, plus the deduplicate flag.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Dto;

public record SetDeduplicateDossiersRequestDto
{
    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    [Required]
    [JsonPropertyName("idpTenantId")]
    public Guid? IdpTenantId { get; set; }

    /// <summary>
    /// Neither nullable nor [Required], so an omitted deduplicate binds as false.
    /// </summary>
    [JsonPropertyName("deduplicate")]
    public bool Deduplicate { get; set; }
}
