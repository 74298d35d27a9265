/*
 * Returns the path of the created export batch as a plain class with one required string.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public class CreateExportBatchResponseDto
{
    [Required]
    [JsonPropertyName("exportBatchPath")]
    public string ExportBatchPath { get; set; }
}
