// Stand-in for Microsoft.Identity.Web.MicrosoftGraph's AddMicrosoftGraph: registers the served
// Microsoft.Graph GraphServiceClient with tokens from Microsoft.Identity.Web's token acquisition;
// not the vendor's code.
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using Microsoft.Graph;
using Microsoft.Kiota.Abstractions.Authentication;

namespace Microsoft.Identity.Web;

/// <summary>Settings of the "MicrosoftGraph" section.</summary>
public class MicrosoftGraphOptions
{
    public string BaseUrl { get; set; } = "https://graph.microsoft.com/v1.0";

    /// <summary>Space-separated scopes, e.g. "User.Read".</summary>
    public string? Scopes { get; set; } = "User.Read";
}

public static class MicrosoftGraphExtensions
{
    /// <summary>
    /// Binds <see cref="MicrosoftGraphOptions"/> from the section and registers a scoped
    /// <see cref="GraphServiceClient"/> whose requests carry the signed-in user's token for the
    /// configured scopes.
    /// </summary>
    public static MicrosoftIdentityAppCallsWebApiAuthenticationBuilder AddMicrosoftGraph(
        this MicrosoftIdentityAppCallsWebApiAuthenticationBuilder builder, IConfigurationSection configurationSection)
    {
        builder.Services.Configure<MicrosoftGraphOptions>(configurationSection);
        builder.Services.AddHttpClient();
        builder.Services.TryAddScoped(provider =>
        {
            var options = provider.GetRequiredService<IOptions<MicrosoftGraphOptions>>().Value;
            var tokenProvider = new TokenAcquisitionAccessTokenProvider(
                provider.GetRequiredService<ITokenAcquisition>(),
                (options.Scopes ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries),
                new Uri(options.BaseUrl).Host);
            var httpClient = provider.GetRequiredService<IHttpClientFactory>().CreateClient(nameof(GraphServiceClient));
            return new GraphServiceClient(httpClient, new BaseBearerTokenAuthenticationProvider(tokenProvider), options.BaseUrl);
        });
        return builder;
    }

    private sealed class TokenAcquisitionAccessTokenProvider(ITokenAcquisition tokenAcquisition, string[] scopes, string host)
        : IAccessTokenProvider
    {
        public AllowedHostsValidator AllowedHostsValidator { get; } = new([host]);

        public Task<string> GetAuthorizationTokenAsync(Uri uri, Dictionary<string, object>? additionalAuthenticationContext = null,
            CancellationToken cancellationToken = default)
            => AllowedHostsValidator.IsUrlHostValid(uri)
                ? tokenAcquisition.GetAccessTokenForUserAsync(scopes)
                : Task.FromResult(string.Empty);
    }
}
