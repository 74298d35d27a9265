/*
 * MediatR command wrapping a JSON-batch request, answered with a CreateJsonBatchResponseDto.
 */
using MediatR;
using Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Command
{
    public record CreateJsonBatchCommand : IRequest<CreateJsonBatchResponseDto>
    {
        /// <summary>
        /// JSON key batch; a null body fails [Required] validation.
        /// </summary>
        [Required]
        [JsonPropertyName("batch")]
        public CreateJsonBatchRequestDto? Batch { get; set; }
    }
}
