using Microsoft.Extensions.Configuration;
using System.Security.Claims;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Core.Enums;
using Serilog;

namespace Brateria.DossierManager.Portal.Core.Authentication;

/// <summary>
/// Bound from configuration; ClaimsMapping maps each internal claim type to one or more incoming
/// claim types separated by ';'.
/// </summary>
public class AuthenticationSettings
{
    public AuthenticationProtocol Protocol { get; set; }
    public TokenProvider? TokenProvider { get; set; }
    public string? AuthenticationEndpoint { get; set; }
    public string? LogoutPath { get; set; }
    public IConfigurationSection? Configuration { get; set; }
    public Dictionary<string, string>? ClaimsMapping { get; set; }
    public IConfigurationSection? DownstreamApi { get; set; }
    public bool ShouldLogClaims { get; set; }

    /// <summary>
    /// Throws when the section is missing or does not bind to TConfig, so callers never receive
    /// null.
    /// </summary>
    public TConfig TryParseConfiguration<TConfig>() where TConfig : TokenProviderConfiguration
    {
        if (Configuration == null)
        {
            throw new RequiredPropertyIsNullException(nameof(Configuration));
        }

        var config = Configuration.Get<TConfig>();
        if (config == null)
        {
            throw new RequiredPropertyIsNullException(nameof(TConfig));
        }

        return config;
    }

    /// <summary>
    /// Returns an empty list for a null principal, but throws when a principal is present and no
    /// mapping is configured.
    /// </summary>
    public IEnumerable<Claim> TryMapClaims(ClaimsPrincipal? principal)
    {
        var claims = new List<Claim>();

        if (principal is null)
        {
            return claims;
        }

        if (ClaimsMapping == null)
        {
            throw new RequiredPropertyIsNullException(nameof(ClaimsMapping));
        }

        // Check if we need to handle multiple groups. The GroupV2 API pulls back a string with every group which is split by GroupSeparator, this needs to be split into a claim per group
        var singleStringGroups = Configuration?.GetValue<bool>("SingleStringGroups") ?? false;
        // The separator defaults to ';' when the setting is absent.
        var groupSeparator = Configuration?.GetValue<string>("GroupSeparator") ?? ";";

        if (ShouldLogClaims)
        {
            Log.Information("Incoming claims in the Dossier Manager portal: {Claims}", principal.Claims);
        }
       
        foreach (var mapping in ClaimsMapping)
        {
            // A mapping value such as "oid;sub" tries each type, and the first matching claim in
            // principal order wins.
            var potentialKeys = mapping.Value.Split(";", StringSplitOptions.RemoveEmptyEntries);

            // The exact value "custom_internal" takes the tenant id from configuration instead of
            // from the principal.
            if (mapping.Key == "IdentityProviderTenantId" && mapping.Value == "custom_internal")
            {
                // Tenant details may come from another source than the principal (ie JWT header, or appsettings). This allows us to keep our multi-tenancy
                if (Configuration == null)
                {
                    throw new RequiredPropertyIsNullException(nameof(Configuration));
                }

                var tenantId = Configuration.GetValue<string>("TenantId");
                if (tenantId == null)
                {
                    throw new RequiredPropertyIsNullException("configuration has no tenantId, this must be set when using custom_internal tenantId");
                }
                    
                var claim = new Claim(mapping.Key, tenantId);
                    
                claims.Add(claim);
            }
            else
            {
                // If the claim is a group, map each separate group, else map the single claim we've got for that type
                if (mapping.Key == "Groups")
                {
                    // Groups match on any of the ';' separated types, the same as other claims.
                    foreach (var value in principal.Claims.Where(c => potentialKeys.Contains(c.Type)))
                    {
                        if (singleStringGroups)
                        {
                            // With separator ';', "a;b;c" becomes three Groups claims; empty
                            // pieces are kept because no split options are passed.
                            foreach (var group in value.Value.Split(groupSeparator))
                            {
                                claims.Add(new Claim(mapping.Key, group));
                            }
                        }
                        else
                        {
                            claims.Add(new Claim(mapping.Key, value.Value));
                        }
                    } 
                }
                else
                {
                    var value = principal.Claims.FirstOrDefault(c => potentialKeys.Contains(c.Type));
                    // A claim type with no matching incoming claim is left out rather than added
                    // empty.
                    if (value?.Value != null)
                    {
                        var claim = new Claim(mapping.Key, value.Value);
                        claims.Add(claim);
                    }
                }
            }
        }

        return claims;
    }
}
