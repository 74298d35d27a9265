/*
 * Result of processing an export: file name, size, whether the output is split into zip parts, and
 * how many.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.DossierExport.Dto;

public sealed record ProcessDossierExportResponseDto
{
    [Required]
    [JsonPropertyName("fileName")]
    public required string FileName { get; set; } = null!;

    [Required]
    [JsonPropertyName("isZipParts")]
    public required bool IsZipParts { get; set; }

    [Required]
    [JsonPropertyName("fileSize")]
    public required long FileSize { get; set; }

    /// <summary>
    /// With required on an int?, callers must set it, but null is still an allowed value.
    /// </summary>
    [Required]
    [JsonPropertyName("partCount")]
    public required int? PartCount { get; set; }
}
