/*
 * Reply to a process request, with the new process id and a manual validation URL, both validated
 * as required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto
{
    public record CreateProcessReprocessResponseDto
    {
        [JsonPropertyName("manualValidationUrl")]
        [Required]
        public Uri ManualValidationUrl { get; set; }

        [JsonPropertyName("processId")]
        [Required]
        public int? ProcessId { get; set; }
    }
}
