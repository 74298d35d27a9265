/*
 * Issues an HMAC-SHA256-signed JWT from the internal token settings, with claims for tenant id,
 * user identifier, user name and any groups. The token expires 30 minutes after creation. Its
 * "IdentityProviderTenantId" claim is the type that ValidateAllowedTenants looks for.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using Microsoft.IdentityModel.Tokens;
using Brateria.Common.Crosscutting.Exceptions;

namespace Brateria.Core.Settings;

public static class TokenService
{
    /// <summary>
    /// Generate JWT token with claims
    /// </summary>
    /// <returns>JWT token</returns>
    public static string GenerateToken(
    InternalTokenConfiguration tokenConfiguration,
    string tenantId,
    string userUniqueIdentifier,
    string userName,
    List<string>? groups
)
    {
        // The checks run in this order and stop at the first missing setting, so a configuration
        // lacking both SecretKey and Issuer reports only SecretKey.
        if (tokenConfiguration.SecretKey is null)
        {
            throw new RequiredPropertyIsNullException(nameof(tokenConfiguration.SecretKey));
        }
        if (tokenConfiguration.Issuer is null)
        {
            throw new RequiredPropertyIsNullException(nameof(tokenConfiguration.Issuer));
        }
        if (tokenConfiguration.Audience is null)
        {
            throw new RequiredPropertyIsNullException(nameof(tokenConfiguration.Audience));
        }

        // Symmetric key used for token signing
        var securityKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(tokenConfiguration.SecretKey));
        // The key is the UTF-8 bytes of SecretKey, so a verifier must hold the same secret string
        // to validate the signature.
        var credentials = new SigningCredentials(securityKey, SecurityAlgorithms.HmacSha256);

        // Claims inside the token
        var claims = new List<Claim>
        {
            new Claim("IdentityProviderTenantId", tenantId),
            new Claim("UserUniqueIdentifier", userUniqueIdentifier),
            new Claim("UserName", userName)
        };

        // Each group becomes its own "Groups" claim, the type that GetGroupClaims reads back; a
        // null or empty list adds none.
        if (groups != null && groups.Count != 0)
        {
            foreach (var group in groups)
            {
                claims.Add(new Claim("Groups", group));
            }
        }

        // Create token
        var tokenDescriptor = new SecurityTokenDescriptor
        {
            Subject = new ClaimsIdentity(claims),
            Issuer = tokenConfiguration.Issuer,
            Audience = tokenConfiguration.Audience,
            Expires = DateTime.UtcNow.AddMinutes(30),          // Token expiry
            SigningCredentials = credentials
        };

        // CreateToken builds the token from the descriptor, and WriteToken serializes it to the
        // compact header.payload.signature string.
        var tokenHandler = new JwtSecurityTokenHandler();
        var token = tokenHandler.CreateToken(tokenDescriptor);

        // Return token string
        return tokenHandler.WriteToken(token);
    }
}
