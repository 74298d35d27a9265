namespace Brateria.Core.Settings;


/// <summary>
/// Represents an Entra Id configuration.
/// </summary>
public class EntraIdConfiguration : TokenProviderConfiguration
{
    /// <summary>
    /// Gets or sets the instance.
    /// </summary>
    public string? Instance { get; set; }
    /// <summary>
    /// Bound from configuration like its neighbours. ValidateAllowedTenants in the base class
    /// checks the tenant claim only against AllowedTenantIds, not against Domain or TenantId.
    /// </summary>
    public string? Domain { get; set; }
    /// <summary>
    /// Gets or sets the tenant id.
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// Gets or sets the client id.
    /// </summary>
    public string? ClientId { get; set; }
    
    /// <summary>
    /// Gets or sets the callback path.
    /// </summary>
    public string? CallbackPath { get; set; }

    /// <summary>
    /// Gets or sets the scopes.
    /// </summary>
    public string? Scopes { get; set; }
    /// <summary>
    /// Gets or sets the client secret.
    /// </summary>
    public string? ClientSecret { get; set; }
    /// <summary>
    /// Gets or sets the client certificates.
    /// </summary>
    public string[]? ClientCertificates { get; set; }

}
