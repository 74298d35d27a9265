// Stand-in for ITfoxtec.Identity.Saml2.MvcCore's CreateSession/DeleteSession: replacement of the
// members this project calls; not the vendor's code.
using System.Security.Claims;
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;

namespace ITfoxtec.Identity.Saml2.MvcCore;

public static class Saml2SessionExtensions
{
    /// <summary>
    /// Signs the user of a read and validated SAML2 response in with the SAML2 cookie scheme
    /// (<see cref="Saml2Constants.AuthenticationScheme"/>), after <paramref name="claimsTransform"/>
    /// when given, and makes that principal the request's user. The session lasts
    /// <paramref name="lifetime"/>, or else as long as the assertion is valid.
    /// </summary>
    public static async Task<ClaimsPrincipal> CreateSession(this Saml2AuthnResponse saml2AuthnResponse, HttpContext httpContext,
        TimeSpan? lifetime = null, bool isPersistent = false, Func<ClaimsPrincipal, ClaimsPrincipal>? claimsTransform = null)
    {
        var identity = saml2AuthnResponse.ClaimsIdentity;
        if (identity is not { IsAuthenticated: true })
            throw new InvalidOperationException("The SAML2 response holds no authenticated claims identity.");

        var principal = new ClaimsPrincipal(identity);
        var transformed = claimsTransform == null ? principal : claimsTransform(principal);

        var now = DateTimeOffset.UtcNow;
        var properties = new AuthenticationProperties
        {
            AllowRefresh = false,
            IsPersistent = isPersistent,
            IssuedUtc = now,
            ExpiresUtc = lifetime.HasValue ? now.Add(lifetime.Value)
                : saml2AuthnResponse.SecurityTokenValidTo > now ? saml2AuthnResponse.SecurityTokenValidTo : null
        };

        await httpContext.SignInAsync(Saml2Constants.AuthenticationScheme, transformed, properties);
        httpContext.User = transformed;
        return transformed;
    }

    /// <summary>Ends the local session: signs out of the SAML2 cookie scheme.</summary>
    public static async Task<Saml2LogoutRequest> DeleteSession(this Saml2LogoutRequest saml2LogoutRequest, HttpContext httpContext)
    {
        await httpContext.SignOutAsync(Saml2Constants.AuthenticationScheme);
        return saml2LogoutRequest;
    }
}
