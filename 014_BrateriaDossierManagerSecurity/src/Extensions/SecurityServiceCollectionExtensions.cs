using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

using Brateria.DossierManager.Security.CredentialStore;

namespace Brateria.DossierManager.Security.Extensions;

public static class SecurityServiceCollectionExtensions
{
    private const String AuthenticationConfigurationSection = "Authentication:Configuration";
    private const String TokenProviderKey = "Authentication:TokenProvider";

    /// <summary>
    /// Registers the local credential store and the <see cref="SecretConfigurationManager"/> of the
    /// application named <paramref name="applicationPrefix"/>.
    /// </summary>
    public static IServiceCollection AddBrateriaSecurity(this IServiceCollection services, String applicationPrefix)
    {
        ArgumentNullException.ThrowIfNull(services);
        ArgumentException.ThrowIfNullOrEmpty(applicationPrefix);

        services.AddSingleton<ISecretStore>(provider => new FileSecretStore(provider.GetRequiredService<IConfiguration>(), applicationPrefix));
        services.AddSingleton(provider => new SecretConfigurationManager(
            provider.GetRequiredService<IConfiguration>(),
            provider.GetRequiredService<ISecretStore>(),
            applicationPrefix));

        return services;
    }

    /// <summary>
    /// Registers <see cref="DossierManagerAuthenticationConfiguration"/> read from
    /// <c>Authentication:Configuration</c>. The token provider is read from that section, or else
    /// from <c>Authentication:TokenProvider</c>, where the API keeps it. With the internal token
    /// provider the JWT signing key must be a valid HMAC secret. Needs <see cref="AddBrateriaSecurity"/>.
    /// </summary>
    public static IServiceCollection AddDossierManagerAuthenticationConfiguration(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        services.AddSingleton(provider =>
        {
            IConfiguration configuration = provider.GetRequiredService<IConfiguration>();
            IConfigurationSection section = configuration.GetSection(AuthenticationConfigurationSection);

            DossierManagerAuthenticationConfiguration authenticationConfiguration = new(provider.GetRequiredService<SecretConfigurationManager>());
            authenticationConfiguration.ApplyNestedAuthenticationConfiguration(section);
            if (section["TokenProvider"] is null)
            {
                authenticationConfiguration.AuthenticationType = DossierManagerAuthenticationConfiguration.GetAuthenticationTypeEnum(configuration[TokenProviderKey]);
            }

            if (authenticationConfiguration.AuthenticationType == AuthenticationType.Internal)
            {
                JwtSecretValidator.ValidateHmacSecret(authenticationConfiguration.InternalJwtSecretKey, AuthenticationConfigurationSection + ":SecretKey");
            }

            return authenticationConfiguration;
        });

        return services;
    }
}
