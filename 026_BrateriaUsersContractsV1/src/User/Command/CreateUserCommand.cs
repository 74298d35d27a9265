/*
 * Command body for creating a user account, answered with CreateUserResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

public record CreateUserCommand : IRequest<CreateUserResponseDto>
{
    [Required]
    [JsonPropertyName("user")]
    public CreateUserRequestDto? User { get; set; }
}
