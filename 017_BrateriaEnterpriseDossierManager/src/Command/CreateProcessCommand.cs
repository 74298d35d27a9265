/*
 * MediatR request carrying a process-creation payload, answered with a CreateProcessResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Enterprise.DossierManager.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.DossierManager.Contracts.V1.Process.Command;

public record CreateProcessCommand : IRequest<CreateProcessResponseDto>
{
    /// <summary>
    /// Validation rejects the command when the "process" JSON object is missing or null.
    /// </summary>
    [Required]
    [JsonPropertyName("process")]
    public CreateProcessRequestDto Process { get; set; }
}
