/*
 * Wraps a DeleteSubsetRequestDto, read from the JSON property "subset", in a MediatR request whose
 * handler returns DeleteSubsetResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;

namespace Brateria.Dossiers.Contracts.V1.Subset.Command;

public record DeleteSubsetCommand : IRequest<DeleteSubsetResponseDto>
{
    [Required]
    [JsonPropertyName("subset")]
    public DeleteSubsetRequestDto Subset { get; set; } = null!;
}
