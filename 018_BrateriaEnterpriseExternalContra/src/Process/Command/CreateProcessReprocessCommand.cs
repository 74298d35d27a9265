/*
 * MediatR request that wraps a single reprocess payload; its handler returns a
 * CreateProcessReprocessResponseDto.
 */
using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Enterprise.External.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.External.Contracts.V1.Process.Command;

public record CreateProcessReprocessCommand : IRequest<CreateProcessReprocessResponseDto>
{
    /// <summary>
    /// A missing "process" key leaves this null, which [Required] validation rejects.
    /// </summary>
    [Required]
    [JsonPropertyName("process")]
    public CreateProcessReprocessRequestDto? Process { get; set; }
}
