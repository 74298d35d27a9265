/*
 * Pairs a user name with a user id; the required modifier forces object initializers to set both.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public sealed record GetUserIdByUserNameResponseDto
{
    [JsonPropertyName("userName")]
    public required string UserName { get; init; } 

    [JsonPropertyName("userId")]
    public required Guid UserId { get; init; } 
}
