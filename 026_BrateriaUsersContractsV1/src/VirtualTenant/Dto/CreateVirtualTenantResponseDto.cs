/*
 * Answer carrying the created virtual tenant's Guid, written as tenantId.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.VirtualTenant.Dto;

public record CreateVirtualTenantResponseDto
{
    [JsonPropertyName("tenantId")]
    public Guid TenantId { get; set; }
}
