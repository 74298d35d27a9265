/*
 * Request body for a new identity-provider tenant, mapped to the entity by CreateIdPTenantCreator.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.IdPTenant.Dto;

public record CreateIdPTenantRequestDto
{
    /// <summary>
    /// Both fields are nullable despite Required; the creator throws
    /// RequiredPropertyIsNullException for either.
    /// </summary>
    [Required]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    [Required]
    [JsonPropertyName("tenantId")]
    public Guid? TenantId { get; set; }
}
