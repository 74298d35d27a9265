/*
 * Request body for creating a user: an identity-provider user id, an external tenant id and four
 * role flags. The Guids and flags are nullable so that [Required] can catch an omitted JSON field,
 * which would otherwise bind silently as Guid.Empty or false.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

/// <summary>
/// FromSystem marks a user the system creates itself, which skips the signed-in user's checks.
/// </summary>
public record CreateUserRequestDto
{
    [Required]
    [JsonPropertyName("idPUserId")]
    public Guid? IdPUserId { get; set; }

    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }

    [Required]
    [JsonPropertyName("isTenantAdministrator")]
    public bool? IsTenantAdministrator { get; set; }

    [Required]
    [JsonPropertyName("isTenantCoordinator")]
    public bool? IsTenantCoordinator { get; set; }

    [Required]
    [JsonPropertyName("isTenantHandler")]
    public bool? IsTenantHandler { get; set; }

    [Required]
    [JsonPropertyName("isReadOnly")]
    public bool? IsReadOnly { get; set; }

    /// <summary>
    /// Neither nullable nor [Required], so an omitted fromSystem binds as false.
    /// </summary>
    [JsonPropertyName("fromSystem")]
    public bool FromSystem { get; set; }
}
