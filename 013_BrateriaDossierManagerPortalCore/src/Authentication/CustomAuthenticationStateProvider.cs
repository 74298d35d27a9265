/*
 * Supplies Blazor authentication state from the current HttpContext user, and returns an empty
 * unauthenticated principal when there is no context or the user is not authenticated. On the
 * first authenticated call for an instance, it has the user service create the login account and
 * then refresh the signed-in user.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using System.Net.Http.Headers;
using System.Security.Claims;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Identity.Web;
using Brateria.DossierManager.Portal.Core.Users.Services;

namespace Brateria.DossierManager.Portal.Core.Authentication;

public sealed class CustomAuthenticationStateProvider : AuthenticationStateProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Set to true only after both user-service calls succeed; after an HttpRequestException it
    /// stays false, so the next call tries again.
    /// </summary>
    private bool _isAuthStateInitialized;
    private readonly ILogger<CustomAuthenticationStateProvider> _logger;
    private readonly IUserService _userService;

    public CustomAuthenticationStateProvider(IHttpContextAccessor httpContextAccessor, IUserService userService, ILogger<CustomAuthenticationStateProvider> logger)
    {
        _userService = userService;
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
        _isAuthStateInitialized = false;
    }

    public override async Task<AuthenticationState> GetAuthenticationStateAsync()
    {
        // A ClaimsIdentity with no authentication type reports IsAuthenticated as false, so this
        // is the anonymous default.
        var authState = new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity()));
        Microsoft.AspNetCore.Http.HttpContext? httpContext = _httpContextAccessor.HttpContext;
        if (httpContext?.User.Identity == null || !httpContext.User.Identity.IsAuthenticated)
        {
            return authState;
        }

        authState = new AuthenticationState(httpContext.User);

        if (!_isAuthStateInitialized)
        {
            try
            {
                // The account is created before the refresh, so the refresh runs against an
                // existing account.
                await _userService.CreateUserLoginAccount();
                await _userService.RefreshSignedInUser();

                _isAuthStateInitialized = true;

            }
            catch (MicrosoftIdentityWebChallengeUserException ex)
            {
                _logger.LogError(ex, "Exception occurred: {Message}", ex.Message);
                // Logged and then rethrown so the challenge reaches the caller instead of being
                // lost.
                throw;
            }
            catch (HttpRequestException ex)
            {
                // Swallowed: the authenticated state is still returned, and initialization is
                // retried on the next call.
                _logger.LogError(ex, "Exception occurred: {Message}", ex.Message);
            }
        }
           
        return authState;
    }
}
