using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Users.Contracts.V1.User.Dto;

/// <summary>
/// EXTSYS_IdPTenantId is a plain Guid, so an absent value arrives as Guid.Empty, not null.
/// [Required] on EXTSYS_Groups rejects a null list but accepts an empty one.
/// </summary>
public record GetUserClaimsByUsernameAndIdPTenantIdRequestDto
{
    /// <summary>
    /// Null, empty or whitespace-only names fail [Required].
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_username")]
    public string? EXTSYS_Username { get; set; } = default!;

    /// <summary>
    /// This is the tenant that the user is logging in to, this is the id of the tenant that is managed by the External IdP
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_idPTenantId")]
    public Guid EXTSYS_IdPTenantId { get; set; } = default!;

    /// <summary>
    /// OPTIONAL, depending on what actual tenant the user is logging in to. This could be a client tenant which would mean EXTSYS_IdPTenantId is the parent tenant
    /// and EXTSYS_VirtualTenantId is the client tenant that is managed by the Auth Service
    /// </summary>
    [JsonPropertyName("EXTSYS_virtualTenantId")]
    public Guid? EXTSYS_VirtualTenantId { get; set; } = default!;

    /// <summary>
    /// The security groups that the user is a member of
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_groups")]
    public List<string>? EXTSYS_Groups { get; set; } = default!;
}
