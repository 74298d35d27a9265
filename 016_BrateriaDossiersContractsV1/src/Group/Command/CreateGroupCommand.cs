/*
 * MediatR command carrying a required group creation payload under the JSON key group, answered
 * with CreateGroupResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.Dossiers.Contracts.V1.Group.Command;

public record CreateGroupCommand : IRequest<CreateGroupResponseDto>
{
    [JsonPropertyName("group")]
    [Required]
    public CreateGroupRequestDto Group { get; set; }
}
