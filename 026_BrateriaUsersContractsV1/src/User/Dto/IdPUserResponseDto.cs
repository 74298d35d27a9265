/*
 * Identifies a user at an external identity provider by id and user name; the tenant id is
 * optional and may stay null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public record IdPUserResponseDto
{
    [Required]
    [JsonPropertyName("externalUserId")]
    public Guid? ExternalUserId { get; set; }

    [JsonPropertyName("idpTenantId")]
    public Guid? IdpTenantId { get; set; }

    [Required]
    [JsonPropertyName("userName")]
    public string? UserName { get; set; }
}
