using Microsoft.Extensions.DependencyInjection;
using Brateria.Settings.Persistence.Extensions;

namespace Brateria.Settings.Extensions;

/// <summary>
/// Extension methods for registering settings services in the <see cref="IServiceCollection"/>.
/// </summary>
public static class SettingsServiceCollectionExtensions
{
    /// <summary>
    /// Registers the settings persistence services for data access.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="connectionString">The database connection string.</param>
    /// <returns>The updated <see cref="IServiceCollection"/>.</returns>
    public static IServiceCollection AddDataAccessSettings(
        this IServiceCollection services,
        string connectionString)
    {
        // All database registration is delegated to the persistence layer; this method only
        // exposes it under the settings name.
        return services.AddSettingsPersistence(connectionString);
    }

    /// <summary>
    /// Registers the in-memory settings persistence services for data access.
    /// </summary>
    /// <param name="services">The service collection.</param>
    /// <param name="databaseName">The in-memory database name.</param>
    /// <returns>The updated <see cref="IServiceCollection"/>.</returns>
    public static IServiceCollection AddDataAccessInMemorySettings(
        this IServiceCollection services,
        string databaseName)
    {
        // Use this instead of AddDataAccessSettings, not alongside it, since both register the
        // settings persistence services; the database name selects the in-memory store.
        return services.AddSettingsInMemoryPersistence(databaseName);
    }
}
