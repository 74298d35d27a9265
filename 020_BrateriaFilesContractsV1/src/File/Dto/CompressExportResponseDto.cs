/*
 * Returns the compressed file's name and size, plus the zip-part flag and part count, as an
 * init-only JSON record.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public sealed record CompressExportResponseDto
{
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; init; }

    [Required]
    [JsonPropertyName("isZipParts")]
    public bool IsZipParts { get; init; }

    [Required]
    [JsonPropertyName("fileSize")]
    public long FileSize { get; init; }

    /// <summary>
    /// Unlike the bool and long members, PartCount is nullable, so Required rejects a null value
    /// here.
    /// </summary>
    [Required]
    [JsonPropertyName("partCount")]
    public int? PartCount { get; init; }
}
