/*
 * Settings for an internal token provider, bound from configuration by the token-provider parser.
 */
namespace Brateria.DossierManager.Portal.Core.Authentication;

public class InternalTokenConfiguration:TokenProviderConfiguration
{
    public string Issuer { get; set; }
    public string Audience { get; set; }
    public string SecretKey { get; set; }
}
