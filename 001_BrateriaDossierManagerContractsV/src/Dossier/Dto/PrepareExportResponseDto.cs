/*
 * Result of preparing an export: file name, size and ZIP-part split details.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

public sealed record PrepareExportResponseDto
{
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = null!;

    [Required]
    [JsonPropertyName("isZipParts")]
    public bool IsZipParts { get; set; }

    [Required]
    [JsonPropertyName("fileSize")]
    public long FileSize { get; set; }

    /// <summary>
    /// Nullable so Required can reject an absent value, unlike FileSize and IsZipParts, which
    /// default to zero and false.
    /// </summary>
    [Required]
    [JsonPropertyName("partCount")]
    public int? PartCount { get; set; }
}
