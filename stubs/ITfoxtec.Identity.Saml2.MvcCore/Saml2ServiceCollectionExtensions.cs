// Stand-in for ITfoxtec.Identity.Saml2.MvcCore.Configuration's AddSaml2/UseSaml2: replacement of
// the members this project calls; not the vendor's code.
using ITfoxtec.Identity.Saml2.Schemas;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace ITfoxtec.Identity.Saml2.MvcCore.Configuration;

public static class Saml2ServiceCollectionExtensions
{
    /// <summary>
    /// Makes the SAML2 cookie scheme (<see cref="Saml2Constants.AuthenticationScheme"/>) the default
    /// authentication scheme. An unauthenticated request is sent to <paramref name="loginPath"/>
    /// with its ReturnUrl.
    /// </summary>
    public static IServiceCollection AddSaml2(this IServiceCollection services, string loginPath = "/Auth/Login",
        bool slidingExpiration = false, string? accessDeniedPath = null, SameSiteMode cookieSameSite = SameSiteMode.Lax,
        string? cookieDomain = null, CookieSecurePolicy cookieSecurePolicy = CookieSecurePolicy.SameAsRequest)
    {
        services.AddAuthentication(Saml2Constants.AuthenticationScheme)
            .AddCookie(Saml2Constants.AuthenticationScheme, options =>
            {
                options.LoginPath = new PathString(loginPath);
                options.SlidingExpiration = slidingExpiration;
                if (!string.IsNullOrEmpty(accessDeniedPath))
                    options.AccessDeniedPath = new PathString(accessDeniedPath);
                options.Cookie.SameSite = cookieSameSite;
                options.Cookie.SecurePolicy = cookieSecurePolicy;
                if (!string.IsNullOrEmpty(cookieDomain))
                    options.Cookie.Domain = cookieDomain;
            });
        return services;
    }

    /// <summary>Adds authentication to the pipeline, for the SAML2 cookie scheme.</summary>
    public static IApplicationBuilder UseSaml2(this IApplicationBuilder app) => app.UseAuthentication();
}
