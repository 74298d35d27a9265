/*
 * Carries a list of System.Security.Claims claims in an init-only property.
 */
using System.Security.Claims;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public record GetUserClaimsByUsernameAndIdPTenantIdResponseDto
{
    public List<Claim> Claims { get; init; }
}
