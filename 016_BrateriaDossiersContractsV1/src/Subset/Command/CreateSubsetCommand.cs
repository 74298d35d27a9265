/*
 * Wraps a CreateSubsetRequestDto, read from the JSON property "subset", in a MediatR request whose
 * handler returns CreateSubsetResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Subset.Dto;

namespace Brateria.Dossiers.Contracts.V1.Subset.Command;

public record CreateSubsetCommand : IRequest<CreateSubsetResponseDto>
{
    [Required]
    [JsonPropertyName("subset")]
    public CreateSubsetRequestDto Subset { get; set; } = null!;
}
