using System.Security.Claims;
using Microsoft.Extensions.Configuration;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Enums;
using Serilog;

namespace Brateria.Core.Settings;

/// <summary>
/// Represents the authentication configuration.
/// </summary>
public class AuthenticationSettings
{
    /// <summary>
    /// Gets or sets the authentication protocol.
    /// </summary>
    public AuthenticationProtocol Protocol { get; set; }

    /// <summary>
    /// Gets or sets the token provider.
    /// </summary>
    public TokenProvider? TokenProvider { get; set; }

    /// <summary>
    /// Gets or sets the configuration section.
    /// </summary>
    public IConfigurationSection? Configuration { get; set; }

    /// <summary>
    /// Gets or sets the claims mapping.
    /// </summary>
    public Dictionary<string, string>? ClaimsMapping { get; set; }

    /// <summary>
    /// Gets or sets the downstream api configuration section.
    /// </summary>
    public IConfigurationSection? DownstreamApi { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the incoming claims should be logged.
    /// </summary>
    public bool ShouldLogClaims { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether this instance should use verbose security logging.
    /// </summary>
    public bool VerboseSecurityLogging { get; set; }

    /// <summary>
    /// Represents the token Configuration for Security tokens.
    /// </summary>
    public TConfig TryParseConfiguration<TConfig>()
        where TConfig : TokenProviderConfiguration
    {
        // A missing section is an error rather than an empty configuration.
        if (Configuration is null)
        {
            throw new RequiredPropertyIsNullException(nameof(Configuration));
        }

        // Get binds the section onto a new TConfig and returns null when the section holds no
        // values.
        var configuration = Configuration.Get<TConfig>();

        if (configuration is null)
        {
            // nameof(TConfig) yields the literal text "TConfig", not the bound type's name.
            throw new RequiredPropertyIsNullException(nameof(TConfig));
        }

        return configuration;
    }

    /// <summary>
    /// Tries to map the claims.
    /// </summary>
    /// <param name="principal">The principal.</param>
    /// <returns>The user claims.</returns>
    /// <exception cref="RequiredPropertyIsNullException">ClaimsMapping</exception>
    public IEnumerable<Claim> TryMapClaims(ClaimsPrincipal principal)
    {
        var newClaims = new List<Claim>();

        // Checked before ClaimsMapping, so a null principal yields an empty list and never throws.
        if (principal is null)
        {
            return newClaims;
        }

        if (ClaimsMapping is null)
        {
            throw new RequiredPropertyIsNullException(nameof(ClaimsMapping));
        }

        if (ShouldLogClaims)
        {
            Log.Information("Incoming claims in the Dossier Manager API: {Claims}", principal.Claims);
        }

        // Each key is the outgoing claim type and each value names the incoming type or types.
        // Output follows the dictionary's order.
        foreach (var mapping in ClaimsMapping)
        {
            // "Groups" copies every matching incoming claim, compared case-insensitively. Its
            // value is one whole type, not split on ';'. The output type stays "Groups", which
            // GetGroupClaims reads.
            if (mapping.Key == "Groups")
            {
                //special case for multiple Group claims, these need to never be renamed
                var possibleValues = principal.Claims.Where(c => string.Equals(c.Type, mapping.Value, StringComparison.OrdinalIgnoreCase));
                foreach (var val in possibleValues)
                {
                    newClaims.Add(new Claim(mapping.Key, val.Value));
                }
                continue;
            }
            //can contain multiple possible keys delimited by ;
            var potentialKeys = mapping.Value.Split(";", StringSplitOptions.RemoveEmptyEntries);

            //Case-sensitive check
            var claim = principal.Claims.FirstOrDefault(c => potentialKeys.Contains(c.Type));

            if (claim?.Value is not null)
            {
                var newClaim = new Claim(mapping.Key, claim.Value);
                newClaims.Add(newClaim);
            }
        }


        return newClaims;
    }
}
