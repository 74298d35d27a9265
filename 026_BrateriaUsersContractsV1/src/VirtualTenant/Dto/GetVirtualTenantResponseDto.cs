/*
 * Read model of one virtual tenant: its id, identity-provider tenant id, name and deduplicate
 * flag.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Dto;

public record GetVirtualTenantResponseDto
{
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("idpTenantId")]
    public Guid? IdpTenantId { get; set; }

    [JsonPropertyName("tenantName")]
    public string? TenantName { get; set; }

    /// <summary>
    /// Non-nullable, so it reads as false when not set.
    /// </summary>
    [JsonPropertyName("deduplicate")]
    public bool Deduplicate { get; set; }
}
