using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Diagnostics.HealthChecks;

namespace Brateria.DossierManager.Api.HealthChecks;

public static class HealthCheckExtensions
{
    /// <summary>
    /// Registers the health check that tells the API process answers.
    /// </summary>
    public static IServiceCollection AddApplicationHealthChecks(this IServiceCollection services)
    {
        services.AddHealthChecks()
            .AddCheck("self", () => HealthCheckResult.Healthy());
        return services;
    }

    /// <summary>
    /// Maps /health, open to anonymous callers (the controllers' RequireAuthorization does not cover it).
    /// </summary>
    public static IEndpointRouteBuilder MapApplicationHealthChecks(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapHealthChecks("/health").AllowAnonymous();
        return endpoints;
    }
}
