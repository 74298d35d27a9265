// Stand-in for the Seq.Api client: replacement of the members this project calls; not the vendor's code.
using Seq.Api.ResourceGroups;

namespace Seq.Api;

/// <summary>
/// A connection to a Seq server (here: stubs/SeqServer) at serverUrl, sending apiKey as X-Seq-ApiKey.
/// </summary>
public sealed class SeqConnection : IDisposable
{
    private readonly HttpClient _httpClient;

    public SeqConnection(string serverUrl, string? apiKey = null)
    {
        ArgumentNullException.ThrowIfNull(serverUrl);
        _httpClient = new HttpClient
        {
            BaseAddress = new Uri(serverUrl.EndsWith('/') ? serverUrl : serverUrl + "/"),
        };
        if (!string.IsNullOrEmpty(apiKey))
        {
            _httpClient.DefaultRequestHeaders.Add("X-Seq-ApiKey", apiKey);
        }
        Events = new EventsResourceGroup(_httpClient);
    }

    public EventsResourceGroup Events { get; }

    public void Dispose() => _httpClient.Dispose();
}
