/*
 * Login details a token is requested for: the identity-provider tenant, the user's unique
 * identifier, the user name and optional group names.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Command;

public record AcquireTokenRequest
{
    /// <summary>
    /// A nullable Guid, so Required can reject a missing value instead of accepting Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("identityProviderTenantId")]
    public Guid? IdentityProviderTenantId { get; set; }

    [Required]
    [JsonPropertyName("userUniqueIdentifier")]
    public string? UserUniqueIdentifier { get; set; }

    [Required]
    [JsonPropertyName("userName")]
    public string? UserName { get; set; }

    /// <summary>
    /// Optional, since it has no Required attribute; it may be null or absent.
    /// </summary>
    [JsonPropertyName("groups")]
    public List<string>? Groups { get; set; }
}
