/*
 * Provides null-tolerant helpers on an optional HttpContext for the client's IP address and for
 * claim values. Each helper returns null instead of throwing when the context, the user or the
 * value is missing.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace Brateria.DossierManager.Portal.Core.Common;

public static class HttpContextHelpers
{
    public static string? GetClientIpAddress(this HttpContext? context)
    {
        if (context is null)
        {
            return null;
        }

        // The checks run in order: X-Forwarded-For, then X-Real-IP, then the socket's remote
        // address. FirstOrDefault takes the first header value whole, so a list such as "a, b" is
        // returned unsplit.
        var forwarded = context.Request.Headers["X-Forwarded-For"].FirstOrDefault();
        if (!string.IsNullOrEmpty(forwarded)) return forwarded;

        var real = context.Request.Headers["X-Real-IP"].FirstOrDefault();
        if (!string.IsNullOrEmpty(real)) return real;

        return context.Connection.RemoteIpAddress?.ToString();
    }

    /// <summary>
    /// Unlike the overload above, this is not an extension method, and the fallback applies only
    /// when every source yields null.
    /// </summary>
    public static string? GetClientIpAddress(HttpContext context, string fallback)
    {
        return GetClientIpAddress(context) ?? fallback;
    }

    public static string? GetCurrentUserId(this HttpContext? context)
    {
        if (context is null)
        {
            return null;
        }

        if (context.User == null)
        {
            return null;
        }

        // Reads the claim type that AuthenticationSettings.TryMapClaims emits for the user's
        // identifier, and returns the first such claim.
        var id = context.User.FindFirst("UserUniqueIdentifier");
        if (id == null)
        {
            return null;
        }

        return id.Value;
    }

    public static string? GetClaimValue(HttpContext? context, string claimType)
    {
        if (context is null)
        {
            return null;
        }

        if (context.User == null)
        {
            return null;
        }

        var value = context.User.FindFirst(claimType);
        if (value == null)
        {
            return null;
        }

        return value.Value;
    }
}
