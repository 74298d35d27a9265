/*
 * MediatR command carrying one file create-or-update request; its handler returns no result.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public record CreateOrUpdateFileCommand : IRequest
    {
        /// <summary>
        /// JSON key file; a null body fails [Required] validation.
        /// </summary>
        [Required]
        [JsonPropertyName("file")]
        public CreateOrUpdateFileRequestDto? File { get; set; }
    }
}
