/*
 * MediatR request that carries a DeleteGroupRequestDto under JSON key "group"; its handler replies
 * with a DeleteGroupResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Users.Contracts.V1.Group.Dto;

namespace Brateria.Users.Contracts.V1.Group.Command;

public record DeleteGroupCommand : IRequest<DeleteGroupResponseDto>
{
    [Required]
    [JsonPropertyName("group")]
    public DeleteGroupRequestDto? Group { get; set; }
}
