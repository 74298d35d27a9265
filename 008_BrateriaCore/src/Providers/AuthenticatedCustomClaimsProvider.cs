/*
 * Builds a per-request view of the signed-in user from the current HTTP context's principal.
 * GetUserClaims rejects a missing or unauthenticated user with an UnauthorizedAccessException.
 * Otherwise it fills a UserCustomClaims object from two GUID claims, five role checks and the
 * non-blank "Groups" claims, using the two static helpers. Correlation ids are fetched only when
 * the matching log level is enabled.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Models;

namespace Brateria.Core.Providers;

/// <summary>
/// Represents an authenticated custom claims provider.
/// </summary>
[ScopedLifetime]
public class AuthenticatedCustomClaimsProvider(
    IHttpContextAccessor httpContextAccessor,
    ILogger<AuthenticatedCustomClaimsProvider> logger,
    ICorrelationIdProvider correlationIdProvider) : IAuthenticatedCustomClaimsProvider
{
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    /// <summary>
    /// Reassigned on every GetUserClaims call, so each call rebuilds the claims from the current
    /// principal instead of reusing an earlier result.
    /// </summary>
    private UserCustomClaims? _userCustomClaims;
    private readonly ILogger<AuthenticatedCustomClaimsProvider> _logger = logger;
    private readonly ICorrelationIdProvider _correlationIdProvider = correlationIdProvider;

    /// <summary>
    /// Gets the user claims.
    /// </summary>
    /// <returns>The user claims.</returns>
    /// <exception cref="RequiredPropertyIsNullException">_userCustomClaims</exception>
    public UserCustomClaims GetUserClaims()
    {
        var user = _httpContextAccessor.HttpContext?.User;

        // A missing HttpContext, a missing identity or an unauthenticated identity all take this
        // branch, because the null-conditional chain yields null in the first two cases.
        if (user?.Identity == null || !user.Identity.IsAuthenticated)
        {
            if (_logger.IsEnabled(LogLevel.Warning))
            {
                // The id is requested only inside the level check, so none is created when
                // warnings are not logged.
                var correlationId = _correlationIdProvider.GetOrCreateCorrelationId();

                _logger.LogWarning("Unauthorized user tried accessing function. CorrelationId: {CorrelationId}", correlationId);
            }

            throw new UnauthorizedAccessException("Error you cannot access this function unauthorized");
        }

        // Each GUID property stays null when its claim is absent, blank or not a GUID, and each
        // role flag is false when the principal lacks that role.
        _userCustomClaims = new UserCustomClaims
        {
            VirtualTenantId = GetGuidClaim(user, "VirtualTenantId"),
            UserExternalId = GetGuidClaim(user, "UserExternalId"),
            IsGlobalAdmin = user.IsInRole("IsGlobalAdmin"),
            IsIdpTenantAdmin = user.IsInRole("IsIdpTenantAdmin"),
            IsTenantAdministrator = user.IsInRole("IsTenantAdministrator"),
            IsTenantCoordinator = user.IsInRole("IsTenantCoordinator"),
            IsTenantHandler = user.IsInRole("IsTenantHandler"),
            Groups = GetGroupClaims(user)
        };

        if (_logger.IsEnabled(LogLevel.Debug))
        {
            var correlationId = _correlationIdProvider.GetOrCreateCorrelationId();

            _logger.LogDebug("Successfully created user claims for user with id: {UserId}. CorrelationId: {CorrelationId}", _userCustomClaims.UserExternalId, correlationId);
        }

        return _userCustomClaims;
    }

    /// <summary>
    /// Gets a GUID claim.
    /// </summary>
    /// <param name="principal">The principal.</param>
    /// <param name="guidClaim">The GUID claim name.</param>
    /// <returns>The claim as a nullable Guid. Returns null if the claim is missing or invalid.</returns>
    private static Guid? GetGuidClaim(ClaimsPrincipal principal, string guidClaim)
    {
        // Only the first claim of this type counts; if it is blank or unparseable the result is
        // null even when a later claim of the same type holds a valid GUID.
        var claim = principal.Claims.FirstOrDefault(c => c.Type == guidClaim);
        if (claim == null || string.IsNullOrWhiteSpace(claim.Value))
        {
            return null;
        }

        if (Guid.TryParse(claim.Value, out var guidValue))
        {
            return guidValue;
        }

        return null;
    }

    /// <summary>
    /// Gets the group claims.
    /// </summary>
    /// <param name="principal">The principal.</param>
    /// <returns>The group claim values.</returns>
    public static List<string> GetGroupClaims(ClaimsPrincipal principal)
    {
        // The type match is case-sensitive, and the list keeps claim order and duplicates; it is
        // empty, not null, when there are no group claims.
        var groupClaimPairs = principal.Claims.Where(c => c.Type == "Groups");

        var retval = new List<string>();

        foreach (var claim in groupClaimPairs)
        {
            // Blank or whitespace-only values are dropped, so group claims "a", " ", "a" yield
            // ["a", "a"].
            if (claim != null && !string.IsNullOrWhiteSpace(claim.Value))
            {
                retval.Add(claim.Value);
            }
        }

         return retval;
    }
}
