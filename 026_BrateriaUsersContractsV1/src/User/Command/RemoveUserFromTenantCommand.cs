/*
 * Command body that removes a user from a tenant; the details sit in User and nothing is returned.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

public record RemoveUserFromTenantCommand : IRequest
{
    [Required]
    [JsonPropertyName("user")]
    public RemoveUserFromTenantRequestDto? User { get; set; }
}
