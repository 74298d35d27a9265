using Microsoft.AspNetCore.Builder;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Brateria.Users.Context;
using Brateria.Users.DbModel;
using Brateria.Users.Providers;
using Brateria.Users.Repository;

namespace Brateria.Users.Extensions;

public static class UsersServiceCollectionExtensions
{
    /// <summary>
    /// Registers the PostgreSQL context for production use.
    /// </summary>
    public static IServiceCollection AddDataAccessUsers(this IServiceCollection services, string connectionString)
    {
        services.AddDbContext<UsersDbContext>(options =>
        {
            options.UseNpgsql(connectionString, sqlOptions =>
            {
                // Collection parameters in queries are sent as separate SQL parameters, one per
                // element.
                sqlOptions.UseParameterizedCollectionMode(ParameterTranslationMode.MultipleParameters);
            });
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        // The interface resolves to the same scoped instance as the concrete context, so the
        // repositories of one scope share one change tracker.
        services.AddScoped<IUsersDbContext>(provider => provider.GetRequiredService<UsersDbContext>());

        return services;
    }

    public static IServiceCollection AddDataAccessInMemoryUsers(this IServiceCollection services, string databaseName)
    {
        services.AddDbContext<UsersDbContext>(options =>
        {
            // Contexts built with the same databaseName share one in-memory store within the
            // process.
            options.UseInMemoryDatabase(databaseName);
        }, ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddScoped<IUsersDbContext>(provider => provider.GetRequiredService<UsersDbContext>());

        return services;
    }

    /// <summary>
    /// The factory resolves the concrete IdPIdProvider, which the attribute scan registers only
    /// under its interface.
    /// </summary>
    public static IServiceCollection AddIdPIdProviders(this IServiceCollection services)
    {
        services.AddScoped<IdPIdProvider>();
        services.AddScoped<IIdPIdProviderFactory, IdPIdProviderFactory>();

        return services;
    }

    /// <summary>
    /// Stores an identity-provider tenant allowed by the configuration; a tenant whose id is
    /// already stored is left as it is.
    /// </summary>
    public static void SeedUsersTenant(this WebApplication app, Guid tenantId, string tenantName)
    {
        using var scope = app.Services.CreateScope();
        var repository = scope.ServiceProvider.GetRequiredService<IIdPTenantRepository>();

        repository.CreateIdpTenant(new IdPTenant
        {
            TenantId = tenantId,
            Name = tenantName
        }).GetAwaiter().GetResult();
    }
}
