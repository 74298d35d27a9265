/*
 * Wires the settings persistence layer into dependency injection, with one entry point backed by
 * PostgreSQL through Npgsql and one backed by the EF Core in-memory provider. Both register the
 * same five scoped repositories, a scoped SettingsDbContext with scoped options, and an
 * ISettingsDbContext alias. Callers therefore resolve the same services whichever storage is
 * chosen.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Persistence.Context;
using Brateria.Settings.Persistence.Repositories;

namespace Brateria.Settings.Persistence.Extensions;

public static class SettingsPersistenceServiceCollectionExtensions
{
    /// <summary>
    /// Repositories must be registered alongside the context; both entry points share
    /// SetupRepositories so the PostgreSQL and in-memory setups resolve the same services.
    /// </summary>
    public static IServiceCollection AddSettingsPersistence(this IServiceCollection services, string connectionString)
    {
        SetupRepositories(services);

        services.AddDbContext<SettingsDbContext>(options =>
        {
            options.UseNpgsql(connectionString, sqlOptions =>
            {
                // Translates a collection used in a query, such as a Contains filter, into one SQL
                // parameter per element instead of a single array parameter.
                sqlOptions.UseParameterizedCollectionMode(ParameterTranslationMode.MultipleParameters);
            });
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        // Forwards the interface to the concrete context already in the scope, so repositories
        // taking ISettingsDbContext and code taking SettingsDbContext share one change tracker and
        // one SaveChangesAsync unit of work.
        services.AddScoped<ISettingsDbContext>(provider => provider.GetRequiredService<SettingsDbContext>());

        return services;
    }

    public static IServiceCollection AddSettingsInMemoryPersistence(this IServiceCollection services, string databaseName)
    {
        SetupRepositories(services);

        services.AddDbContext<SettingsDbContext>(options =>
        {
            // Every context created with the same databaseName sees the same in-memory store, so
            // data outlives a single scope for that name.
            options.UseInMemoryDatabase(databaseName);
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddScoped<ISettingsDbContext>(provider => provider.GetRequiredService<SettingsDbContext>());

        return services;
    }
    
    private static void SetupRepositories(IServiceCollection services)
    {
        services.AddScoped<IAnonymizeWorkflowRepository, AnonymizeWorkflowRepository>();
        services.AddScoped<IExportWorkflowRepository, ExportWorkflowRepository>();
        services.AddScoped<IUnpackDocumentsWorkflowRepository, UnpackDocumentsWorkflowRepository>();
        services.AddScoped<IMasterdataRepository, MasterdataRepository>();
        services.AddScoped<ITenantRepository, TenantRepository>();
    }
}
