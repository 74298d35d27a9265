using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto
{
    /// <summary>
    /// Response DTO for create process endpoint
    /// </summary>
    public record CreateProcessResponseDto
    {
        /// <summary>
        /// Process ID of the created process
        /// </summary>
        [Required]
        [JsonPropertyName("processId")]
        public int? ProcessId { get; set; }
    }
}
