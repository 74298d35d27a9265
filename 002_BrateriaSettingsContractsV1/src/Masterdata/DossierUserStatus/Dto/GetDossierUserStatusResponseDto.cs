/*
 * Read model for one dossier user status, returned as a list by the dossier user status query. It
 * carries the shared masterdata fields plus an identifier, a display type, and date and
 * removability flags.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Brateria.Settings.Contracts.V1.Masterdata.Enums;

namespace Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Dto;

public record GetDossierUserStatusResponseDto
{
    [Required]
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    /// <summary>
    /// The flags are nullable, so Required validation fails when a value is absent instead of the
    /// flag silently becoming false.
    /// </summary>
    [Required]
    [JsonPropertyName("isSystem")]
    public bool? IsSystem { get; init; }

    [Required]
    [JsonPropertyName("isActive")]
    public bool? IsActive { get; init; }

    [Required]
    [MinLength(1)]
    [JsonPropertyName("key")]
    public Guid? Key { get; init; }

    [Required]
    [MinLength(1)]
    [JsonPropertyName("value")]
    public string Value { get; init; }

    [Required]
    [JsonPropertyName("displayType")]
    public DisplayType? DisplayType { get; init; }

    [Required]
    [JsonPropertyName("withDate")]
    public bool? WithDate { get; init; }

    [Required]
    [JsonPropertyName("isRemovable")]
    public bool? IsRemovable { get; init; }
}
