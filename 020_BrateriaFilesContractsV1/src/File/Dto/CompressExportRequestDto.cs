/*
 * Defines the JSON request body for compressing a dossier export, with wire names fixed by
 * attributes and values settable only at initialization.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public sealed record CompressExportRequestDto
{
    /// <summary>
    /// Required only rejects null, so on this non-nullable int an absent dossierId deserializes to
    /// 0 and still passes validation.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; init; }

    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; init; }

    [JsonPropertyName("blockZipParts")]
    public bool BlockZipParts { get; init; }

    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; init; }
}
