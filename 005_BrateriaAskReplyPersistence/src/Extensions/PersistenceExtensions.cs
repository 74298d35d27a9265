using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.AskReply.Persistence.Context;
using Brateria.AskReply.Persistence.Repositories;

namespace Brateria.AskReply.Persistence.Extensions;

public static class PersistenceExtensions
{
    /// <summary>
    /// Registers the AskReply context on PostgreSQL and its repositories, all scoped so the
    /// repositories of one scope share one context.
    /// </summary>
    public static IServiceCollection InstallAskReplyPersistence(
        this IServiceCollection services,
        string connectionString)
    {
        services.AddDbContext<AskReplyDbContext>(options => options.UseNpgsql(connectionString),
            ServiceLifetime.Scoped, ServiceLifetime.Scoped);

        services.AddScoped<ISearchQueryRepository, SearchQueryRepository>();
        services.AddScoped<ISearchResultRepository, SearchResultRepository>();

        return services;
    }
}
