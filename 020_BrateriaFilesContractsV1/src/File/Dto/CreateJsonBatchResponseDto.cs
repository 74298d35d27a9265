/*
 * Returns the JSON batch path, serialized under the key exportBatchPath, the same key the export
 * batch response uses.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public class CreateJsonBatchResponseDto
{
    [Required]
    [JsonPropertyName("exportBatchPath")]
    public string JsonBatchPath { get; set; }
}
