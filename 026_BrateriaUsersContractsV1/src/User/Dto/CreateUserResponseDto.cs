/*
 * Serialized answer holding the created user's Guid, written as userId.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public record CreateUserResponseDto
{
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }
}
