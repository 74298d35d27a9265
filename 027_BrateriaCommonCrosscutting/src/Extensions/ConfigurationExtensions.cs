using Microsoft.Extensions.Configuration;

namespace Brateria.Common.Crosscutting.Extensions;

public static class ConfigurationExtensions
{
    /// <summary>
    /// Reads a value that must be configured; a missing or empty value throws.
    /// </summary>
    public static string GetRequiredString(this IConfiguration configuration, string key)
    {
        var value = configuration[key];
        if (string.IsNullOrEmpty(value))
        {
            throw new InvalidOperationException($"Configuration value '{key}' is required but not set.");
        }

        return value;
    }

    /// <summary>
    /// Reads a connection string (ConnectionStrings:{name}) that must be configured; a missing or
    /// empty one throws.
    /// </summary>
    public static string GetRequiredConnectionString(this IConfiguration configuration, string name)
    {
        var connectionString = configuration.GetConnectionString(name);
        if (string.IsNullOrEmpty(connectionString))
        {
            throw new InvalidOperationException($"Connection string '{name}' is required but not set.");
        }

        return connectionString;
    }
}
