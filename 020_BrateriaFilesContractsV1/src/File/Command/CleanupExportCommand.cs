/*
 * MediatR command carrying one cleanup-export request; its handler sends back no result.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public record CleanupExportCommand : IRequest
    {
        /// <summary>
        /// The JSON key stays cleanupCommand whatever the property is called.
        /// </summary>
        [Required]
        [JsonPropertyName("cleanupCommand")]
        public CleanupExportRequestDto? CleanupCommand { get; set; }
    }
}
