/*
 * Describes one downloadable part of an export: its content type, extension, file name and an open
 * stream over its bytes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public sealed record GetExportDownloadPartResponseDto
{
    [Required]
    [JsonPropertyName("contentType")]
    public string? ContentType { get; set; }

    [Required]
    [JsonPropertyName("extension")]
    public string? Extension { get; set; }

    /// <summary>
    /// Serialized under the name formContent, not fileContent.
    /// </summary>
    [Required]
    [JsonPropertyName("formContent")]
    public FileStream? FileContent { get; set; }

    [Required]
    [JsonPropertyName("fileName")]
    public string? Filename { get; set; }
};
