/*
 * MediatR request that wraps one reprocess request DTO under the JSON name "process", answered
 * with a CreateProcessReprocessResponseDto.
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;
using MediatR;


namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command
{
    public record CreateProcessReprocessCommand : IRequest<CreateProcessReprocessResponseDto>
    {
        /// <summary>
        /// The property stays null until deserialized or set, despite default!.
        /// </summary>
        [Required]
        [JsonPropertyName("process")]
        public CreateProcessReprocessRequestDto Process { get; set; } = default!;
    }
}
