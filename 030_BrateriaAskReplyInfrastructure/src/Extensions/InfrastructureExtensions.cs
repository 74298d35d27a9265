using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Brateria.AskReply.Application.Helpers;
using Brateria.AskReply.Infrastructure.BackgroundServices;
using Brateria.AskReply.Infrastructure.Services;

namespace Brateria.AskReply.Infrastructure.Extensions;

public static class InfrastructureExtensions
{
    /// <summary>
    /// Registers the scroll search on the Elasticsearch client the host registers, and the
    /// background run of the waiting search queries.
    /// </summary>
    public static IServiceCollection InstallAskReplyInfrastructure(
        this IServiceCollection services,
        IConfiguration configuration)
    {
        services.AddScoped<IElasticService, ElasticService>();
        services.AddHostedService<SearchQueryBackgroundService>();

        return services;
    }
}
