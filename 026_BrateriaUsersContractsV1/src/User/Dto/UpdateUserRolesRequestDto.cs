/*
 * Request body naming one user and the role flags to apply to it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

/// <summary>
/// A role left null is not changed.
/// </summary>
public record UpdateUserRolesRequestDto
{
    /// <summary>
    /// Guid is a value type, so [Required] never fails here: an omitted userId binds as Guid.Empty
    /// rather than being rejected.
    /// </summary>
    [Required]
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }

    [JsonPropertyName("isTenantAdministrator")]
    public bool? IsTenantAdministrator { get; set; }

    [JsonPropertyName("isTenantCoordinator")]
    public bool? IsTenantCoordinator { get; set; }

    [JsonPropertyName("isTenantHandler")]
    public bool? IsTenantHandler { get; set; }

    [JsonPropertyName("isReadOnly")]
    public bool? IsReadOnly { get; set; }
}
