using System.Net.Http.Json;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Connectors.Enterprise.Settings;

namespace Brateria.Connectors.Enterprise.Services.Process;

internal static class EnterpriseHttpClient
{
    /// <summary>
    /// A client per call from the factory, addressed at the configured process service.
    /// </summary>
    public static HttpClient Create(IHttpClientFactory httpClientFactory, ProcessReprocessOptions options)
    {
        if (string.IsNullOrWhiteSpace(options.BaseUrl))
        {
            throw new RequiredPropertyIsNullException("Enterprise:ProcessReprocessing:BaseUrl");
        }

        var client = httpClientFactory.CreateClient(nameof(EnterpriseHttpClient));
        client.BaseAddress = new Uri(options.BaseUrl);

        return client;
    }

    /// <summary>
    /// An answer without a body reads as null; a body is read as JSON.
    /// </summary>
    public static async Task<T?> ReadOptional<T>(HttpResponseMessage response) where T : class
    {
        if (response.Content.Headers.ContentLength == 0)
        {
            return null;
        }

        return await response.Content.ReadFromJsonAsync<T>();
    }
}
