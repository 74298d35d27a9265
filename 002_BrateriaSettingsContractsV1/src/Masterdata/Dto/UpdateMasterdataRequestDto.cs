/*
 * One masterdata entry to write, pairing a required key with a value that must hold at least one
 * character.
 */
using System;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Settings.Contracts.V1.Masterdata.Dto;

public record UpdateMasterdataRequestDto
{
    [Required]
    [JsonPropertyName("key")]
    public Guid? Key { get; init; }

    [Required]
    [MinLength(1)]
    [JsonPropertyName("value")]
    public string Value { get; init; }
}
