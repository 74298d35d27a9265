/*
 * JSON response carrying one required file id under the key fileId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.File.Dto;

public record CreateFileIfNotExistsResponseDto
{
    [JsonPropertyName("fileId")]
    [Required]
    public Guid? FileId { get; set; }
}
