/*
 * Response body returning the id of the created process under the JSON key processId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

public record CreateProcessExportResponseDto
{
    [Required]
    [JsonPropertyName("processId")]
    public int? ProcessId { get; set; }
}
