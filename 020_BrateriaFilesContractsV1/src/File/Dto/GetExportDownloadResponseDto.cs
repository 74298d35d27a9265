/*
 * Describes a downloadable export with the same four members as the part response, but unsealed so
 * it can be derived from.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record GetExportDownloadResponseDto
{
    [Required]
    [JsonPropertyName("contentType")]
    public string? ContentType { get; set; }

    [Required]
    [JsonPropertyName("extension")]
    public string? Extension { get; set; }

    /// <summary>
    /// The JSON name is formContent, matching the part response.
    /// </summary>
    [Required]
    [JsonPropertyName("formContent")]
    public FileStream? FileContent { get; set; }

    [Required]
    [JsonPropertyName("fileName")]
    public string? Filename { get; set; }
};
