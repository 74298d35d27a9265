namespace Brateria.Core.Settings;

/// <summary>
/// Represents the Seq configuration.
/// </summary>
public class SeqSettings
{
    /// <summary>
    /// Parameterless constructor used by configuration binding; both properties stay null when
    /// unset.
    /// </summary>
    public SeqSettings(){}
    /// <summary>
    /// Gets or sets the API key token.
    /// </summary>
    public string? ApiKeyToken { get; set; }

    /// <summary>
    /// Gets or sets the URI.
    /// </summary>
    public string? Uri { get; set; }
}
