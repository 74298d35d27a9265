/*
 * JSON request body carrying a document id, file extension and file type, each marked required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.File.Enums;

namespace Brateria.Dossiers.Contracts.V1.File.Dto;

public record CreateFileIfNotExistsRequestDto
{
    /// <summary>
    /// Nullable, so a missing value stays null and fails the Required check instead of binding to a
    /// default.
    /// </summary>
    [JsonPropertyName("documentId")]
    [Required]
    public Guid? DocumentId { get; set; }
    [JsonPropertyName("extension")]
    [Required]
    public string? Extension { get; set; }
    [JsonPropertyName("fileType")]
    [Required]
    public FileType? FileType { get; set; }
}
