/*
 * MediatR request that wraps a bulk reprocess payload; its handler returns a
 * CreateProcessReprocessBulkResponseDto.
 */
using MediatR;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Enterprise.External.Contracts.V1.Process.Dto;

namespace Brateria.Enterprise.External.Contracts.V1.Process.Command;

public record CreateProcessReprocessBulkCommand : IRequest<CreateProcessReprocessBulkResponseDto>
{
    /// <summary>
    /// Nullable, so a missing "process" key deserializes to null, which [Required] validation
    /// rejects.
    /// </summary>
    [Required]
    [JsonPropertyName("process")]
    public CreateProcessReprocessBulkRequestDto? Process { get; set; }
}
