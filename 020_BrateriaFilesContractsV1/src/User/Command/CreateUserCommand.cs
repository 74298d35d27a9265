/*
 * MediatR command wrapping a user-creation request under JSON key "user", answered with an integer
 * user id.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Files.Contracts.V1.User.Dto;

namespace Brateria.Files.Contracts.V1.User.Command;

public record CreateUserCommand : IRequest<CreateUserResponseDto>
{
    [Required]
    [JsonPropertyName("user")]
    public CreateUserRequestDto User { get; set; }
}
