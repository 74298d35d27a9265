using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Dto;

/// <summary>
/// DTO for a request to create a group (or update an existing one).
/// </summary>
public record CreateGroupRequestDto
{
    /// <summary>
    /// Name of the group.
    /// </summary>
    [Required]
    [JsonPropertyName("name")]
    public string Name { get; set; } = null!;

    /// <summary>
    /// ID of the tenant associated with the IDP.
    /// </summary>
    [Required]
    [JsonPropertyName("idpTenantId")]
    public Guid IdpTenantId { get; set; }

    /// <summary>
    /// The ID of the group in the external system.
    /// </summary>
    [Required]
    [JsonPropertyName("externalId")]
    public required string ExternalId { get; set; }

    /// <summary>
    /// ID of the virtual tenant associated with the group.
    /// </summary>
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; } = null!;

    /// <summary>
    /// Whether group members are tenant administrators.
    /// </summary>
    [Required]
    [JsonPropertyName("isTenantAdministrator")]
    public bool? IsTenantAdministrator { get; set; }

    /// <summary>
    /// Whether group members are tenant coordinators.
    /// </summary>
    [Required]
    [JsonPropertyName("isTenantCoordinator")]
    public bool? IsTenantCoordinator { get; set; }

    /// <summary>
    /// Whether group members are tenant handlers.
    /// </summary>
    [Required]
    [JsonPropertyName("isTenantHandler")]
    public bool? IsTenantHandler { get; set; }

    /// <summary>
    /// Whether group members have read-only permission.
    /// </summary>
    [Required]
    [JsonPropertyName("isReadOnly")]
    public bool? IsReadOnly { get; set; }
}
