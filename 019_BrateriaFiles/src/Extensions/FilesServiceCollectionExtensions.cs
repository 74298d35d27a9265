using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Files.Context;

namespace Brateria.Files.Extensions;

public static class FilesServiceCollectionExtensions
{
    /// <summary>
    /// Registers the PostgreSQL context for production use.
    /// </summary>
    public static IServiceCollection AddDataAccessFiles(
        this IServiceCollection services,
        string connectionString
    )
    {
        services.AddDbContext<FilesDbContext>(
            options => options.UseNpgsql(
                connectionString,
                o => o.UseParameterizedCollectionMode(ParameterTranslationMode.MultipleParameters)),
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        // The interface resolves to the same scoped instance as the concrete context, so the
        // repositories of one request share one change tracker.
        services.AddScoped<IFilesDbContext>(p => p.GetRequiredService<FilesDbContext>());

        return services;
    }

    /// <summary>
    /// Contexts built with the same databaseName share one in-memory store within the process.
    /// </summary>
    public static IServiceCollection AddDataAccessInMemoryFiles(
        this IServiceCollection services,
        string databaseName
    )
    {
        services.AddDbContext<FilesDbContext>(
            options => options.UseInMemoryDatabase(databaseName),
            ServiceLifetime.Scoped,
            ServiceLifetime.Scoped);

        services.AddScoped<IFilesDbContext>(p => p.GetRequiredService<FilesDbContext>());

        return services;
    }
}
