/*
 * Dependency-injection setup for the dossiers module. AddDossiersServices registers the activity
 * registry and the export dispatcher as singletons. AddDataAccessDossiers and
 * AddDataAccessInMemoryDossiers are alternatives: each registers DossiersDbContext, one against
 * PostgreSQL and one against the EF Core in-memory provider. Both also map IDossiersDbContext to
 * that same context, so a host calls only one of them.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Brateria.Dossiers.Activities;
using Brateria.Dossiers.Abstractions;
using Brateria.Dossiers.BackgroundJobs;
using Brateria.Dossiers.Persistence.Context;
using System;
using System.Text.Json;

namespace Brateria.Dossiers.Extensions;

public static class DossiersServiceCollectionExtensions
{
    public static IServiceCollection AddDossiersServices(this IServiceCollection services)
    {
        // The registry is built once, here, from the module's assembly, and every resolution
        // shares that instance.
        services.AddSingleton(new ActivityRegistry(DossiersAssemblyReference.Assembly));
        services.AddSingleton<IDossierExportProcessingDispatcher, DossierExportProcessingDispatcher>();

        return services;
    }

    /// <summary>
    /// Registers the PostgreSQL context for production use.
    /// </summary>
    public static IServiceCollection AddDataAccessDossiers(
        this IServiceCollection services,
        string connectionString
    )
    {
        // Collection parameters expand to one SQL parameter per element. Commands may run for 600
        // seconds. Transient failures are retried at most three times, with each delay capped at
        // five seconds. The context and its options are both scoped.
        services.AddDbContext<DossiersDbContext>(
            options => options.UseNpgsql(
                connectionString,
                    o => o.UseParameterizedCollectionMode(Microsoft.EntityFrameworkCore.ParameterTranslationMode.MultipleParameters)
                        .CommandTimeout(600)
                        .EnableRetryOnFailure(maxRetryCount: 3, maxRetryDelay: TimeSpan.FromSeconds(5), errorCodesToAdd: null)),
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        // The interface resolves to the scoped DossiersDbContext already in the scope, not to a
        // second instance.
        services.AddScoped<IDossiersDbContext>(p => p.GetRequiredService<DossiersDbContext>());

        return services;
    }

    public static IServiceCollection AddDataAccessInMemoryDossiers(
        this IServiceCollection services,
        string databaseName
    )
    {
        // No timeout or retry settings apply here. Contexts given the same databaseName share one
        // in-memory store.
        services.AddDbContext<DossiersDbContext>(
            options => options.UseInMemoryDatabase(databaseName),
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        services.AddScoped<IDossiersDbContext>(p => p.GetRequiredService<DossiersDbContext>());

        return services;
    }
}
