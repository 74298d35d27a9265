namespace Brateria.Core.Settings;


/// <summary>
/// Represents an internal token configuration.
/// </summary>
public class InternalTokenConfiguration : TokenProviderConfiguration
{
    /// <summary>
    /// Gets or sets the issuer.
    /// </summary>
    public string? Issuer { get; set; }
    /// <summary>
    /// Gets or sets the audience.
    /// </summary>
    public string? Audience { get; set; }
    /// <summary>
    /// Gets or sets the secret key.
    /// </summary>
    public string? SecretKey { get; set; }
}
