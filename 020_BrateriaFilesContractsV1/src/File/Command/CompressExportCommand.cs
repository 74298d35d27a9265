/*
 * MediatR command wrapping a compress-export request, answered with a CompressExportResponseDto.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public sealed record CompressExportCommand : IRequest<CompressExportResponseDto>
    {
        /// <summary>
        /// Bound from the JSON key Request, not Export, so clients must send that name.
        /// </summary>
        [Required]
        [JsonPropertyName("Request")]
        public CompressExportRequestDto? Export { get; set; }
    }
}
