/*
 * Returns a stored file's dossier, external id, content type, extension and its content as a
 * stream.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record GetFileResponseDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("fileExternalId")]
    public Guid? FileExternalId { get; set; }

    [Required]
    [JsonPropertyName("contentType")]
    public string? ContentType { get; set; }

    [Required]
    [JsonPropertyName("extension")]
    public string? Extension { get; set; }

    /// <summary>
    /// Typed as a general Stream rather than FileStream, so content need not come from a file on
    /// disk; the JSON name is formContent.
    /// </summary>
    [Required]
    [JsonPropertyName("formContent")]
    public Stream? FileContent { get; set; }
};
