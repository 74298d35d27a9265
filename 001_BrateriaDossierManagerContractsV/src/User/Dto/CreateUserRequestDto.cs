using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Dto;

/// <summary>
/// DTO for a request to create a user (or update an existing one).
/// </summary>
public record CreateUserRequestDto
{
    /// <summary>
    /// ID of the user, according to the IDP.
    /// </summary>
    [Required]
    [JsonPropertyName("idPUserId")]
    public Guid? IdPUserId { get; set; } = null!;

    /// <summary>
    /// ID of the tenant, according to the external system.
    /// </summary>
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; } = null!;

    /// <summary>
    /// Whether user is a tenant administrator.
    /// </summary>
    [Required]
    [JsonPropertyName("isTenantAdministrator")]
    public bool? IsTenantAdministrator { get; set; }

    /// <summary>
    /// Whether user is a tenant coordinator.
    /// </summary>
    [Required]
    [JsonPropertyName("isTenantCoordinator")]
    public bool? IsTenantCoordinator { get; set; }

    /// <summary>
    /// Whether user is a tenant handler.
    /// </summary>
    [Required]
    [JsonPropertyName("isTenantHandler")]
    public bool? IsTenantHandler { get; set; }

    /// <summary>
    /// Whether user has read-only permission.
    /// </summary>
    [Required]
    [JsonPropertyName("isReadOnly")]
    public bool? IsReadOnly { get; set; }

    /// <summary>
    /// Whether user comes from the external system.
    /// </summary>
    [Required]
    public bool FromSystem { get; set; } = false;
}
