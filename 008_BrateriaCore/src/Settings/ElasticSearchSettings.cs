namespace Brateria.Core.Settings;

/// <summary>
/// Represents the elastic search configuration.
/// </summary>
public class ElasticSearchSettings
{
    /// <summary>
    /// Public parameterless constructor used by configuration binding. Unset properties keep their
    /// defaults, so ScrollDuration stays "1m" and EnableElastic stays false.
    /// </summary>
    public ElasticSearchSettings(){}

    /// <summary>
    /// Gets or sets the environment.
    /// </summary>
    public string? Environment { get; set; }

    /// <summary>
    /// Gets or sets the uris.
    /// </summary>
    public string? Uris { get; set; }

    /// <summary>
    /// Gets or sets the username.
    /// </summary>
    public string? Username { get; set; }

    /// <summary>
    /// Gets or sets the password.
    /// </summary>
    public string? Password { get; set; }

    /// <summary>
    /// Gets or sets the scroll duration. Defaults to 1 minute.
    /// </summary>
    public string? ScrollDuration { get; set; } = "1m";

    /// <summary>
    /// Gets or sets a value indicating whether this instance is enabled.
    /// </summary>
    public bool EnableElastic { get; set; }
}
