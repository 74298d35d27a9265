/*
 * Queries Seq's events endpoint over HTTP, scoped to the configured application. The constructor
 * reads and checks the URI, API key and application name. GetSeqEventsByFilterAsync ANDs the
 * caller's filter and an optional lower time bound onto the application clause, then URL-encodes
 * it and issues a GET with a fresh HttpClient per call. It deserializes the JSON body
 * case-insensitively into SeqEvent objects.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using System.Net.Http;

namespace Brateria.Dossiers.Services;

/// <summary>
/// Event shape returned by Seq's /api/events endpoints
/// </summary>
public class SeqEvent
{
    /// <summary>
    /// Kept as the raw string from the response, so callers parse it themselves.
    /// </summary>
    public string? Timestamp { get; set; }

    public List<SeqRawProperty>? Properties  { get; set; }

    /// <summary>
    /// Declared as object, so System.Text.Json yields a JsonElement for each token.
    /// </summary>
    public List<object>? MessageTemplateTokens { get; set; }
}

/// <summary>
/// Name-value pair used in Seq's properties collection
/// </summary>
public class SeqRawProperty
{
    public string? Name { get; set; }

    /// <summary>
    /// Likewise deserialized as a JsonElement, whatever the JSON type.
    /// </summary>
    public object? Value { get; set; }
}

/// <summary>
/// Reads historical log events from Seq
/// </summary>
[ScopedLifetime]
public class SeqService : Brateria.Dossiers.Abstractions.ISeqService, IDisposable
{
    private readonly string _seqUri;
    private readonly string _seqApiKey;
    private readonly string _applicationQueryFilter;

    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true
    };

    private bool _disposed;

    public SeqService(IConfiguration configuration)
    {
        // Missing keys become empty strings, so the single check below rejects both absent and
        // empty values.
        _seqUri = configuration.GetValue<string>("SeqSettings:Uri") ?? string.Empty;
        _seqApiKey = configuration.GetValue<string>("SeqSettings:ApiKeyToken") ?? string.Empty;
        var applicationName = configuration.GetValue<string>("Application:Name");

        if (string.IsNullOrEmpty(_seqUri) || string.IsNullOrEmpty(_seqApiKey) || string.IsNullOrEmpty(applicationName))
        {
            throw new InvalidOperationException("Seq configuration missing");
        }

        _applicationQueryFilter = $"Application = '{applicationName}'";
    }

    public async Task<List<SeqEvent>> GetSeqEventsByFilterAsync(string filter, DateTime? fromTimestamp = null)
    {
        // For example, filter "DossierId=5" gives "Application = 'X' AND DossierId=5", while a
        // blank filter leaves only the application clause.
        var fullFilter = string.IsNullOrWhiteSpace(filter)
            ? _applicationQueryFilter
            : $"{_applicationQueryFilter} AND {filter}";

        if (fromTimestamp.HasValue)
        {
            // The round-trip format writes "Z" for UTC values, an offset for local ones, and
            // nothing for unspecified kinds.
            var fromUtc = fromTimestamp.Value.ToString("o");
            fullFilter += $" AND @Timestamp >= DateTime('{fromUtc}')";
        }

        // Escaping is needed because the expression contains spaces, quotes and '=' characters.
        var encodedFilter = Uri.EscapeDataString(fullFilter);
        var path = $"/api/events?filter={encodedFilter}";

        using var client = new HttpClient();
        client.BaseAddress = new Uri(_seqUri);

        client.DefaultRequestHeaders.Add("X-Seq-ApiKey", _seqApiKey);

        var response = await client.GetAsync(path);
        if (!response.IsSuccessStatusCode)
        {
            await response.Content.ReadAsStringAsync();
        }
        // Throws HttpRequestException for any non-success status.
        response.EnsureSuccessStatusCode();

        var seqEvents = JsonSerializer.Deserialize<List<SeqEvent>>(await response.Content.ReadAsStringAsync(), _jsonOptions);

        // A literal JSON null body becomes an empty list.
        return seqEvents ?? [];
    }

    public void Dispose()
    {
        if (!_disposed)
        {
            _disposed = true;
            System.GC.SuppressFinalize(this);
        }
    }
}
