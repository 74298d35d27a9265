using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto
{
    /// <summary>
    /// Response DTO for delete processes by group ID endpoint
    /// </summary>
    public record DeleteProcessesByGroupIdResponseDto
    {
        /// <summary>
        /// List of deleted process IDs
        /// </summary>
        [Required]
        [JsonPropertyName("deletedProcessIds")]
        public List<int> DeletedProcessIds { get; set; }
    }
}
