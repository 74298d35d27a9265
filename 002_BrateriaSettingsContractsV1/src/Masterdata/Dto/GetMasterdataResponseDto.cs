/*
 * Shared masterdata entry as returned to clients: a key, a display value, and system and active
 * flags, all marked Required so that validation rejects null values.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Settings.Contracts.V1.Masterdata.Dto;

public record GetMasterdataResponseDto
{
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
}
