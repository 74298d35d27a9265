/*
 * Command body carrying a user's new role settings in User; it returns nothing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

public record UpdateUserRolesCommand : IRequest
{
    [Required]
    [JsonPropertyName("user")]
    public UpdateUserRolesRequestDto? User { get; set; }
}
