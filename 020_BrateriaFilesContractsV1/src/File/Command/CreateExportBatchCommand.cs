/*
 * MediatR command wrapping an export-batch request, answered with a CreateExportBatchResponseDto.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public record CreateExportBatchCommand : IRequest<CreateExportBatchResponseDto>
    {
        /// <summary>
        /// JSON key batch; a null body fails [Required] validation.
        /// </summary>
        [Required]
        [JsonPropertyName("batch")]
        public CreateExportBatchRequestDto? Batch { get; set; }
    }
}
