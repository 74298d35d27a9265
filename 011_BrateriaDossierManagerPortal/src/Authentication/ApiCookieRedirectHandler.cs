/*
 * Replaces cookie-authentication redirects so that requests under /api get a bare 401 or 403
 * status instead of a login or access-denied page. Other requests go to the supplied fallback
 * delegate if there is one, or else are redirected to the context's RedirectUri.
 */
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;

namespace Brateria.DossierManager.Portal.Authentication;

public static class ApiCookieRedirectHandler
{
    public static Task HandleRedirectToLogin(
        RedirectContext<CookieAuthenticationOptions> context,
        Func<RedirectContext<CookieAuthenticationOptions>, Task>? fallback = null)
        => HandleRedirect(context, 401, fallback);

    public static Task HandleRedirectToAccessDenied(
        RedirectContext<CookieAuthenticationOptions> context,
        Func<RedirectContext<CookieAuthenticationOptions>, Task>? fallback = null)
        => HandleRedirect(context, 403, fallback);

    private static Task HandleRedirect(
        RedirectContext<CookieAuthenticationOptions> context,
        int statusCode,
        Func<RedirectContext<CookieAuthenticationOptions>, Task>? fallback)
    {
        if (IsApiRequest(context.Request))
        {
            context.Response.StatusCode = statusCode;
            return Task.CompletedTask;
        }

        // A fallback takes over the whole non-API response, so the default redirect below is
        // skipped.
        if (fallback is not null)
        {
            return fallback(context);
        }

        context.Response.Redirect(context.RedirectUri);
        return Task.CompletedTask;
    }

    private static bool IsApiRequest(HttpRequest request)
    {
        // Matches whole segments, ignoring case: "/API/x" counts, "/apis" does not.
        return request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase);
    }
}
