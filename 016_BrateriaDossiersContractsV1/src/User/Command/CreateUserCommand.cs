/*
 * MediatR command that creates a user from the nested "user" JSON object and yields
 * CreateUserResponseDto; User holds null until bound, so [Required] catches its absence.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.User.Command;

public record CreateUserCommand : IRequest<CreateUserResponseDto>
{
    [Required]
    [JsonPropertyName("user")]
    public CreateUserRequestDto User { get; set; } = null!;
}
