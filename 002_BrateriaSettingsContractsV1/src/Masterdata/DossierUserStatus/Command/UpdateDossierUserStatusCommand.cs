using System;
using MediatR;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Command;

/// <summary>
/// MediatR request with no response value. Id is settable while the other members are init-only, so
/// Id can still be assigned after the body is read. Value is required, so every initializer must
/// supply it.
/// </summary>
public record UpdateDossierUserStatusCommand : IRequest
{
    /// <summary>
    /// Unique identifier of the dossier user status
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// Display type of the dossier user status
    /// </summary>
    [JsonPropertyName("displayType")]
    public DisplayType DisplayType { get; init; }

    /// <summary>
    /// Indicates whether the status is active
    /// </summary>
    [JsonPropertyName("isActive")]
    public bool IsActive { get; init; }

    /// <summary>
    /// Specifies if the status should include a date
    /// </summary>
    [JsonPropertyName("withDate")]
    public bool WithDate { get; init; }

    /// <summary>
    /// The value of the dossier user status
    /// </summary>
    [Required]
    [JsonPropertyName("value")]
    public required string Value { get; init; }

    /// <summary>
    /// The virtual tenant ID associated with the dossier user status
    /// </summary>
    [Required]
    [JsonPropertyName("virtualTenantId")]
    public Guid VirtualTenantId { get; init; }
}
