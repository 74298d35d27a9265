/*
 * JSON response describing one file by its id, name, extension and file type, and the result type
 * of both file queries.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.File.Enums;

namespace Brateria.Dossiers.Contracts.V1.File.Dto;

public record GetFileResponseDto
{
    /// <summary>
    /// Nullable types let Required flag values that were never set.
    /// </summary>
    [JsonPropertyName("fileId")]
    [Required]
    public Guid? FileId { get; set; }
    [JsonPropertyName("fileName")]
    [Required]
    public string? FileName { get; set; }
    [JsonPropertyName("extension")]
    [Required]
    public string? Extension { get; set; }
    [JsonPropertyName("fileType")]
    [Required]
    public FileType? FileType { get; set; }
}
