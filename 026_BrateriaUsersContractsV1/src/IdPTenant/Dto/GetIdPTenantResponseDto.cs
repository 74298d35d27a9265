/*
 * One identity-provider tenant as returned to callers, filled by IdPTenantCreator from the stored
 * row.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.IdPTenant.Dto;

public record GetIdPTenantResponseDto
{
    /// <summary>
    /// The key of the row, not the identity provider's own tenant id.
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [Required]
    [JsonPropertyName("idPTenantName")]
    public string? IdPTenantName { get; set; }
}
