/*
 * Caches each signed-in user's login-account view model in the shared IMemoryCache. The key is
 * built from the tenant and unique-identifier claims that AuthenticationSettings.TryMapClaims
 * derives from the principal, so reads and writes depend on the same claim-mapping configuration.
 * A read returns null when the request is not authenticated or nothing is cached, while a write
 * needs an authenticated request and throws otherwise.
 */
using Microsoft.AspNetCore.Http;
using System.IO;
using System.Security.Claims;
using Microsoft.Extensions.Caching.Memory;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Serilog;

namespace Brateria.DossierManager.Portal.Core.Authentication;

[ScopedLifetime]
internal sealed class SignedInUserCache : ISignedInUserCache
{
    private readonly IMemoryCache _cache;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly string _keyPrefix;
    private readonly AuthenticationSettings _authenticationSettings;

    public SignedInUserCache(IMemoryCache cache, IHttpContextAccessor httpContextAccessor, AuthenticationSettings authenticationSettings)
    {
        _cache = cache;
        _httpContextAccessor = httpContextAccessor;
        _authenticationSettings = authenticationSettings;
        _keyPrefix = "SignedInUserCache";
    }

    public UserLoginAccountViewModel? GetSignedInUser()
    {
        var principal = GetUserFromHttpContext();
        if (principal is null)
        {
            return null;
        }
        return GetSignedInUser(principal);
    }

    /// <summary>
    /// A cache miss returns null. GetUserKey throws InvalidDataException when the mapped claims
    /// lack a tenant or an identifier, so a principal without those claims fails instead of
    /// missing.
    /// </summary>
    public UserLoginAccountViewModel? GetSignedInUser(ClaimsPrincipal principal)
    {
        var key = GetUserKey(principal);
        
        UserLoginAccountViewModel? user = null;

        if (_cache.TryGetValue(key, out UserLoginAccountViewModel? cachedUser))
        {
            user = cachedUser;
        }
        return user;
    }

    public void AddSignedInUser(UserLoginAccountViewModel signedInUser)
    {
        // Without an authenticated user there is no key to store under, so this throws and nothing
        // is cached.
        var principal = GetUserFromHttpContext() ?? throw new UnauthorizedAccessException();
        var key = GetUserKey(principal);

        // The expiry is absolute, 30 minutes after the write on local time, and does not slide on
        // reads. Writing again for the same user replaces the entry and restarts the 30 minutes.
        _cache.Set(key, signedInUser, DateTime.Now.AddMinutes(30));
    }

    /// <summary>
    /// A null context, null user, null identity or unauthenticated identity each give null, which
    /// callers treat as "no signed-in user".
    /// </summary>
    private ClaimsPrincipal? GetUserFromHttpContext()
    {
        var httpContext = _httpContextAccessor.HttpContext;
        if (httpContext is null)
        {
            return null;
        }
        var principal = httpContext.User;
        if (principal is null)
        {
            return null;
        }
        if (principal.Identity is null)
        {
            return null;
        }
        if (!principal.Identity.IsAuthenticated)
        {
            return null;
        }

        return principal;
    }

    /// <summary>
    /// Tenant "t1" and identifier "u9" give the key "SignedInUserCache_t1_u9". The prefix keeps
    /// these entries apart from other entries in the shared cache.
    /// </summary>
    private string GetUserKey(ClaimsPrincipal principal)
    {
        var mappedClaims = _authenticationSettings.TryMapClaims(principal).ToList();
        if (mappedClaims is null)
        {
            throw new RequiredPropertyIsNullException(nameof(principal));
        }
        var tenant = mappedClaims.FirstOrDefault(c => c.Type == "IdentityProviderTenantId")?.Value;
        var oId = mappedClaims.FirstOrDefault(c => c.Type == "UserUniqueIdentifier")?.Value;

        // Both parts must be non-blank, because a key missing either part could be shared by
        // different users.
        if (string.IsNullOrWhiteSpace(tenant) || string.IsNullOrWhiteSpace(oId))
        {
            throw new InvalidDataException("No TenantId or ObjectId present");
        }

        var pieces = new List<string>();
        
        pieces.Add(_keyPrefix);
        pieces.Add(tenant);
        pieces.Add(oId);

        return string.Join("_", pieces);
    }
}
