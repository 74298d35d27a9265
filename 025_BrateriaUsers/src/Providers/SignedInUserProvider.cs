/*
 * Builds a SignedInIdPUser from the current HTTP request's user. The principal is first checked
 * for presence and authentication. Its claims are then passed through the authentication settings'
 * TryMapClaims, and the mapped claims supply the user name, identity-provider tenant id, unique
 * identifier and group names. Missing or blank required values raise InvalidDataException after a
 * warning is logged.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Settings;
using Brateria.Users.Model;

namespace Brateria.Users.Providers;

[ScopedLifetime]
internal sealed class SignedInUserProvider : ISignedInUserProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly AuthenticationSettings _authenticationSettings;
    private readonly ILogger<SignedInUserProvider> _logger;
    
    public SignedInUserProvider(IHttpContextAccessor httpContextAccessor, AuthenticationSettings authenticationSettings, ILogger<SignedInUserProvider> logger)
    {
        _httpContextAccessor = httpContextAccessor;
        _authenticationSettings = authenticationSettings;
        _logger = logger;
    }
    
    public SignedInIdPUser GetSignedInUser()
    {
        // HttpContext is null outside a request, and that case ends in the same
        // InvalidOperationException as a missing user.
        var user = _httpContextAccessor.HttpContext?.User;
        if (user == null || user.Identity == null)
        {
            _logger.LogWarning("Failed to get user from the context; User or User.Identity is null.");
            throw new InvalidOperationException("Error trying to get a user from the context.");
        }
        
        if (!user.Identity.IsAuthenticated)
        {
            _logger.LogWarning("Access attempt by unauthorized user.");
            throw new UnauthorizedAccessException("Error you cannot access this function unauthorized");
        }
        
        // The lookups below use the mapped claim types, not the raw ones on the principal.
        var mappedClaims = _authenticationSettings.TryMapClaims(user);
        var claims = mappedClaims.ToList();
        
        if (claims == null)
        {
            throw new RequiredPropertyIsNullException("signedInUser");
        }
        
        // Where a claim type repeats, only its first value is used.
        var userName = claims.FirstOrDefault(c => c.Type == "UserName")?.Value;
        var tenantId = claims.FirstOrDefault(c => c.Type == "IdentityProviderTenantId")?.Value;
        var userUniqueIdentifier = claims.FirstOrDefault(c => c.Type == "UserUniqueIdentifier")?.Value;
        // Groups may be empty, and every Groups claim value is kept in claim order.
        var groups = claims
            .Where(c => c.Type == "Groups")
            .Select(x => x.Value)
            .ToList();
        
        if (string.IsNullOrWhiteSpace(userName) || string.IsNullOrWhiteSpace(tenantId) || string.IsNullOrWhiteSpace(userUniqueIdentifier))
        {
            _logger.LogWarning("Required user claims are missing or invalid.");
            throw new InvalidDataException("No UserName or TenantId or UniqueIdentifier present");
        }
        
        _logger.LogDebug("Successfully retrieved signed-in user: {UserName} with Tenant ID: {IdentityProviderTenantId}.", userName, tenantId);
        
        // new Guid throws FormatException if the tenant id is not a valid GUID string, even though
        // it passed the blank check.
        return new SignedInIdPUser
        {
            UserName = userName,
            TenantId = new Guid(tenantId),
            UserUniqueIdentifier = userUniqueIdentifier,
            Groups = groups,
        };
    }
}
