/*
 * Works as a render error boundary that treats session loss differently from other errors. Any
 * other exception goes straight to the base error handling. A session error triggers one full-page
 * navigation to the login endpoint. The return URL carries a retry marker, so if the error comes
 * back after sign-in, the normal error panel is shown. The per-instance _hasRedirected flag stops
 * a repeat redirect when errors arrive again before the reload.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Brateria.DossierManager.Portal.Authentication;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Exceptions;

namespace Brateria.DossierManager.Portal.Common.Authentication;

/// <summary>
/// Catches errors thrown while rendering and redirects the user to sign-in again when the underlying
/// error is an expired / missing user session. Other errors keep the default error-boundary behaviour.
/// </summary>
public sealed class SessionAwareErrorBoundary : ErrorBoundary
{
    private const string DefaultLoginPath = "Auth/Login";
    private const string ReturnUrlParameter = "returnUrl";
    private const string RetriedParameter = "sessionRetried";

    private bool _hasRedirected;

    [Inject]
    private NavigationManager NavigationManager { get; set; } = null!;

    [Inject]
    private AuthenticationSettings AuthenticationSettings { get; set; } = null!;

    [Inject]
    private ILogger<SessionAwareErrorBoundary> Logger { get; set; } = null!;

    protected override Task OnErrorAsync(Exception exception)
    {
        // Only these two exception types are treated as session loss.
        if (exception is not (UserSessionExpiredException or HttpContextNotAvailableException))
        {
            return base.OnErrorAsync(exception);
        }

        if (_hasRedirected || HasAlreadyRetried())
        {
            // The session is still unavailable after the interactive sign-in round trip, so fall back to
            // the normal error panel instead of looping. A fresh navigation retries once more.
            Logger.LogWarning(exception, "User session is still unavailable after re-authenticating; showing the error panel instead of redirecting again.");
            return base.OnErrorAsync(exception);
        }

        // The flag is set before navigating, so another error caught by this instance before the
        // page reloads takes the error-panel path.
        _hasRedirected = true;
        Logger.LogWarning(exception, "User session is no longer available; redirecting to re-authentication.");
        // forceLoad reloads the whole page, which clears this instance's state; only the
        // query-string marker survives into the next attempt.
        NavigationManager.NavigateTo(BuildLoginUrl(), forceLoad: true);

        return Task.CompletedTask;
    }

    private bool HasAlreadyRetried()
    {
        var queryStart = NavigationManager.Uri.IndexOf('?', StringComparison.Ordinal);

        // The check only asks whether the key is present, whatever its value. For example,
        // "/cases?sessionRetried=1" gives true, and a URI without '?' gives false.
        return queryStart >= 0
            && Microsoft.AspNetCore.WebUtilities.QueryHelpers
                .ParseQuery(NavigationManager.Uri.Substring(queryStart))
                .ContainsKey(RetriedParameter);
    }

    private string BuildLoginUrl()
    {
        var endpoint = AuthenticationSettings.AuthenticationEndpoint;
        // A blank endpoint falls back to "Auth/Login", and a leading slash is removed, so
        // "/signin" becomes "signin", relative to the base URI.
        var loginPath = string.IsNullOrWhiteSpace(endpoint) ? DefaultLoginPath : endpoint.TrimStart('/');
        // For the current path "/cases/5", this gives "/cases/5?sessionRetried=1". The line below
        // then URL-encodes it as the returnUrl value:
        // "Auth/Login?returnUrl=%2Fcases%2F5%3FsessionRetried%3D1".
        var returnPath = Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(CurrentLocalPath(), RetriedParameter, "1");

        return Microsoft.AspNetCore.WebUtilities.QueryHelpers.AddQueryString(loginPath, ReturnUrlParameter, returnPath);
    }

    private string CurrentLocalPath()
    {
        var uri = NavigationManager.Uri;

        // A URI outside the application's base falls back to the root path.
        if (!uri.StartsWith(NavigationManager.BaseUri, StringComparison.OrdinalIgnoreCase))
        {
            return "/";
        }

        // The base is stripped and a single leading slash is forced before the path is handed to
        // ReturnUrlSanitizer.
        var baseRelativePath = "/" + NavigationManager.ToBaseRelativePath(uri).TrimStart('/');

        return ReturnUrlSanitizer.ToLocalReturnUrl(baseRelativePath);
    }
}
