/*
 * Payload for creating a group: a name, the IdP tenant and external identifiers, a virtual tenant
 * and four role flags, each bound to a camelCase JSON name.
 */
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Group.Dto;

public record CreateGroupRequestDto
{
    [Required]
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <summary>
    /// Guid is a value type, so [Required] never rejects it; an omitted field deserializes as
    /// Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("idpTenantId")]
    public Guid IdPTenantId { get; set; }

    /// <summary>
    /// The required modifier forces initializers to set ExternalId, yet null still fits its type.
    /// </summary>
    [Required]
    [JsonPropertyName("externalId")]
    public required string? ExternalId { get; set; }

    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }

    /// <summary>
    /// Nullable flags let [Required] reject an omitted flag rather than read it as false.
    /// </summary>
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
    /// Copy constructor; SetsRequiredMembers lets callers skip setting ExternalId.
    /// </summary>
    [SetsRequiredMembers]
    protected CreateGroupRequestDto(CreateGroupRequestDto original)
    {
        Name = original.Name;
        IdPTenantId = original.IdPTenantId;
        ExternalId = original.ExternalId;
        VirtualTenantId = original.VirtualTenantId;
        IsTenantAdministrator = original.IsTenantAdministrator;
        IsTenantCoordinator = original.IsTenantCoordinator;
        IsTenantHandler = original.IsTenantHandler;
        IsReadOnly = original.IsReadOnly;
    }

    #pragma warning disable CS8618
    public CreateGroupRequestDto() { }
    #pragma warning restore CS8618
}
