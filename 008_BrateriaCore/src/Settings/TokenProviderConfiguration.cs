using System.Security.Claims;
using Brateria.Common.Crosscutting.Exceptions;

namespace Brateria.Core.Settings;

/// <summary>
/// Represents a token configuration.
/// </summary>
public abstract class TokenProviderConfiguration
{
    /// <summary>
    /// Gets or sets the tenant.
    /// </summary>
    public string? AllowedTenantIds { get; set; }

    /// <summary>
    /// Bound alongside AllowedTenantIds, but ValidateAllowedTenants compares only tenant ids.
    /// </summary>
    public string? AllowedTenantNames { get; set; }

    /// <summary>
    /// Validates the allowed tenants.
    /// </summary>
    /// <param name="claims">The user claims.</param>
    /// <returns><c>true</c> if the tenant is valid, otherwise <c>false</c>.</returns>
    public bool ValidateAllowedTenants(IEnumerable<Claim> claims)
    {
        // Only the first "IdentityProviderTenantId" claim counts. A caller without one is rejected
        // before the configuration is checked.
        var tenantLogin = claims.FirstOrDefault(x => x.Type == "IdentityProviderTenantId");
        if (tenantLogin == null)
        {
            return false;
        }

        var tenantId = tenantLogin.Value;

        if (AllowedTenantIds is null)
        {
            throw new RequiredPropertyIsNullException(nameof(AllowedTenantIds));
        }

        // A ';'-separated list, so "a;b;" yields two ids. Matching is exact and case-sensitive.
        var tenants = AllowedTenantIds.Split(";", StringSplitOptions.RemoveEmptyEntries);

        if (AllowedTenantIds is null || !tenants.Contains(tenantId))
        {
            return false;
        }

        return true;
    }
}
