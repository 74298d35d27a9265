/*
 * Read model of one user as written to JSON: its ids, name, role flags, its virtual tenant nested
 * as a GetVirtualTenantResponseDto, and a count of new notifications. Every field but the count is
 * nullable, so any of them may be null.
 */
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;

namespace Brateria.Users.Contracts.V1.User.Dto;

/// <summary>
/// A user of a virtual tenant: UserLoginAccountId is the user's id, ExternalUserId the id of its login account (IdP user).
/// </summary>
public record UserResponseDto
{
    [JsonPropertyName("userLoginAccountId")]
    public Guid? UserLoginAccountId { get; set; }

    [JsonPropertyName("externalUserId")]
    public Guid? ExternalUserId { get; set; }

    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }

    [JsonPropertyName("userName")]
    public string? UserName { get; set; }

    [JsonPropertyName("isGlobalAdmin")]
    public bool? IsGlobalAdmin { get; set; }

    [JsonPropertyName("isTenantAdministrator")]
    public bool? IsTenantAdministrator { get; set; }

    [JsonPropertyName("isTenantCoordinator")]
    public bool? IsTenantCoordinator { get; set; }

    [JsonPropertyName("isTenantHandler")]
    public bool? IsTenantHandler { get; set; }

    [JsonPropertyName("isReadOnly")]
    public bool? IsReadOnly { get; set; }

    /// <summary>
    /// The nested tenant object, which may be null when it is not filled.
    /// </summary>
    [JsonPropertyName("virtualTenant")]
    public GetVirtualTenantResponseDto? VirtualTenant { get; set; }

    /// <summary>
    /// Non-nullable, so it reads as 0 rather than null when not set.
    /// </summary>
    [JsonPropertyName("numberOfNewNotifications")]
    public int NumberOfNewNotifications { get; set; }
}
