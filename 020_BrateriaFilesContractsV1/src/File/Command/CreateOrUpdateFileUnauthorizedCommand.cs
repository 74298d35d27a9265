/*
 * Same shape as CreateOrUpdateFileCommand but carries the unauthorized request DTO; no result is
 * returned.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public record CreateOrUpdateFileUnauthorizedCommand : IRequest
    {
        /// <summary>
        /// JSON key file, matching the authorized variant.
        /// </summary>
        [Required]
        [JsonPropertyName("file")]
        public CreateOrUpdateFileUnauthorizedRequestDto? File { get; set; }
    }
}
