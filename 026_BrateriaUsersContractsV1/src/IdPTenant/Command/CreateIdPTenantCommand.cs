/*
 * Command body that carries a new identity-provider tenant under the JSON key idPTenant; it
 * returns nothing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.IdPTenant.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.IdPTenant.Command;

public record CreateIdPTenantCommand : IRequest
{
    /// <summary>
    /// Non-nullable with a null! initializer, so the handler still checks it for null.
    /// </summary>
    [Required]
    [JsonPropertyName("idPTenant")]
    public CreateIdPTenantRequestDto IdPTenant { get; set; } = null!;
}
