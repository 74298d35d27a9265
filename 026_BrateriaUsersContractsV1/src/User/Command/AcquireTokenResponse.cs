/*
 * Response carrying the issued bearer token as a string.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Command;

public record AcquireTokenResponse
{
    [JsonPropertyName("bearerToken")]
    public string? BearerToken { get; set; }
}
