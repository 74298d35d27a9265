using Microsoft.AspNetCore.Authentication.OpenIdConnect;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Web;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Portal.Core.Handlers;

namespace Brateria.DossierManager.Portal.Core.Authentication;

/// <summary>
/// The token side of OpenID Connect sign-in for the portal: how the portal gets the token it
/// sends to the Dossier Manager API. Users sign in with OpenID Connect from the
/// "Authentication:Configuration" section in both cases.
/// </summary>
public static class TokenAcquisitionConfigurationExtensions
{
    /// <summary>
    /// Entra ID: the signed-in user's token for the API is acquired through Microsoft.Identity.Web
    /// and the API is called through the "DossierManagerApi" downstream API.
    /// </summary>
    public static void ConfigureEntraIdTokenAcquisitionForOpenId(this WebApplicationBuilder builder,
        AuthenticationSettings settings)
    {
        if (settings.Configuration == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.Configuration));
        }

        if (settings.DownstreamApi == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.DownstreamApi));
        }

        builder.Services
            .AddAuthentication(OpenIdConnectDefaults.AuthenticationScheme)
            .AddMicrosoftIdentityWebApp(settings.Configuration)
            .EnableTokenAcquisitionToCallDownstreamApi()
            .AddDownstreamApi("DossierManagerApi", settings.DownstreamApi)
            .AddInMemoryTokenCaches();

        // Tracked export downloads go past the user token with the API key on this client.
        AddExternalApiClient(builder, settings.DownstreamApi);

        builder.Services.AddScoped<IDownstreamApiHandler, MicrosoftIdentityDownstreamApiHandler>();
    }

    /// <summary>
    /// Internal: the portal asks the API itself for a token for the signed-in user
    /// (POST api/users/v1/user/AcquireToken, see InternalIdentityDownstreamApiHandler) and calls it
    /// over the "DossierManagerApi" client.
    /// </summary>
    public static void ConfigureInternalTokenAcquisitionForOpenId(this WebApplicationBuilder builder,
        AuthenticationSettings settings)
    {
        if (settings.Configuration == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.Configuration));
        }

        if (settings.DownstreamApi == null)
        {
            throw new RequiredPropertyIsNullException(nameof(settings.DownstreamApi));
        }

        builder.Services
            .AddAuthentication(OpenIdConnectDefaults.AuthenticationScheme)
            .AddMicrosoftIdentityWebApp(settings.Configuration);

        var baseUrl = GetBaseUrl(settings.DownstreamApi);
        builder.Services.AddHttpClient("DossierManagerApi", client =>
        {
            client.Timeout = TimeSpan.FromMinutes(30);
            client.BaseAddress = baseUrl;
        });
        AddExternalApiClient(builder, settings.DownstreamApi);

        builder.Services.AddScoped<IDownstreamApiHandler, InternalIdentityDownstreamApiHandler>();
    }

    private static void AddExternalApiClient(WebApplicationBuilder builder, IConfigurationSection downstreamApi)
    {
        var baseUrl = GetBaseUrl(downstreamApi);
        builder.Services.AddHttpClient("DossierManagerExternalApi", client =>
        {
            client.Timeout = TimeSpan.FromMinutes(30);
            client.BaseAddress = baseUrl;
        });
    }

    private static Uri GetBaseUrl(IConfigurationSection downstreamApi)
    {
        return new Uri(downstreamApi.GetValue<string>("BaseUrl") ??
                       throw new RequiredPropertyIsNullException("Authentication:DownstreamApi:BaseUrl"));
    }
}
