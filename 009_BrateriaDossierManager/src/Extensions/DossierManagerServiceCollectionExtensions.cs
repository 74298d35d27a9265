/*
 * Binds the DossierManagerSettings section to options and also registers the bound settings object
 * itself as a singleton. Consumers can therefore inject DossierManagerSettings directly instead of
 * IOptions.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Brateria.DossierManager.Configuration;

namespace Brateria.DossierManager.Extensions;

public static class DossierManagerServiceCollectionExtensions
{
    public static IServiceCollection AddDossierManagerSettings(this IServiceCollection services, ConfigurationManager configuration)
    {
        services.Configure<DossierManagerSettings>(configuration.GetSection("DossierManagerSettings"));
        services.AddSingleton(sp => sp.GetRequiredService<IOptions<DossierManagerSettings>>().Value);
        return services;
    }
}
