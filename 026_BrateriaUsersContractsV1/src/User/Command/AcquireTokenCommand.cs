/*
 * Command body requesting a bearer token for the login described in Request.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;

namespace Brateria.Users.Contracts.V1.User.Command;

public record AcquireTokenCommand : IRequest<AcquireTokenResponse>
{
    /// <summary>
    /// A nullable wrapper; the login details sit inside it.
    /// </summary>
    [Required]
    [JsonPropertyName("request")]
    public AcquireTokenRequest? Request { get; set; }
}
