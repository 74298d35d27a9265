// Stand-in for Microsoft.Identity.Web.DownstreamApi's AddDownstreamApi: replacement of the members
// this project calls; not the vendor's code.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Identity.Abstractions;

namespace Microsoft.Identity.Web;

public static class DownstreamApiExtensions
{
    /// <summary>
    /// Binds the named service's <see cref="DownstreamApiOptions"/> (BaseUrl, Scopes, RelativePath,
    /// HttpMethod …) from <paramref name="configuration"/> and registers <see cref="IDownstreamApi"/>
    /// over HttpClient.
    /// </summary>
    public static IServiceCollection AddDownstreamApi(this IServiceCollection services, string serviceName,
        IConfiguration configuration)
    {
        services.Configure<DownstreamApiOptions>(serviceName, configuration);
        services.AddHttpClient();
        services.TryAddScoped<IDownstreamApi, DownstreamApi>();
        return services;
    }

    public static MicrosoftIdentityAppCallsWebApiAuthenticationBuilder AddDownstreamApi(
        this MicrosoftIdentityAppCallsWebApiAuthenticationBuilder builder, string serviceName,
        IConfiguration configuration)
    {
        builder.Services.AddDownstreamApi(serviceName, configuration);
        return builder;
    }
}
