/*
 * MediatR request that carries the create-group payload under JSON key "group"; its handler
 * replies with a CreateGroupResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Users.Contracts.V1.Group.Dto;

namespace Brateria.Users.Contracts.V1.Group.Command;

public record CreateGroupCommand : IRequest<CreateGroupResponseDto>
{
    [Required]
    [JsonPropertyName("group")]
    public CreateGroupRequestDto? Group { get; set; }
}
