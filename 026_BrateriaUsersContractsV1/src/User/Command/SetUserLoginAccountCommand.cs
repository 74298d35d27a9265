/*
 * Command naming a user account by Id, answered with SetUserLoginAccountResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.User.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

public record SetUserLoginAccountCommand : IRequest<SetUserLoginAccountResponseDto>
{
    /// <summary>
    /// A nullable Guid, so Required can reject a missing id instead of it binding as Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }
}
