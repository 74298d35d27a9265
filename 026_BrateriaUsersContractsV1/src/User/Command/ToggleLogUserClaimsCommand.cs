/*
 * Command that switches claim logging on or off; a missing key deserializes as false.
 */
using System.Text.Json.Serialization;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

public record ToggleLogUserClaimsCommand : IRequest
{
    [JsonPropertyName("shouldLogClaims")]
    public bool ShouldLogClaims { get; set; }
}
