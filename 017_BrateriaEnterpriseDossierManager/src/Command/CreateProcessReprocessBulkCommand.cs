/*
 * MediatR request that wraps one bulk reprocess request DTO under the JSON name "process",
 * answered with a CreateProcessReprocessBulkResponseDto.
 */
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;
using MediatR;


namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command
{
    public record CreateProcessReprocessBulkCommand : IRequest<CreateProcessReprocessBulkResponseDto>
    {
        /// <summary>
        /// default! only silences the nullable warning, so the property stays null until it is set.
        /// </summary>
        [Required]
        [JsonPropertyName("process")]
        public CreateProcessReprocessBulkRequestDto Process { get; set; } = default!;
    }
}
