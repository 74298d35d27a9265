/*
 * Takes the place of the HTTP layer the portal services call through. Each method appends its
 * verb, endpoint and request object to Calls, and the methods with a result return whatever Answer
 * last set for that endpoint. Responses are keyed by endpoint alone, so different verbs on one
 * endpoint share a response. Nothing is consumed: every call to an answered endpoint gets the same
 * object.
 */
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Handlers;

namespace Brateria.Tests.PortalCore;

/// <summary>
/// Records every call the portal services make (verb, endpoint, request) and answers from the
/// responses queued per endpoint, so a test sees the request a service built without an API.
/// </summary>
internal sealed class FakeDownstreamApiHandler : IDownstreamApiHandler
{
    /// <summary>
    /// Maps endpoint to response. Answer overwrites, so only the last response set for an endpoint
    /// is ever returned.
    /// </summary>
    private readonly Dictionary<string, object?> _responses = new();

    /// <summary>
    /// Kept in call order, so a test can index into it or check the last request a service sent.
    /// </summary>
    public List<(string Verb, string Endpoint, object? Data)> Calls { get; } = [];

    public void Answer(string endpoint, object? response) => _responses[endpoint] = response;

    private TResponse Respond<TResponse>(string verb, string endpoint, object? data) where TResponse : class
    {
        Calls.Add((verb, endpoint, data));
        // An endpoint that was never answered yields null rather than an error. A stored object
        // that is not a TResponse throws InvalidCastException at this cast.
        return _responses.TryGetValue(endpoint, out var response) ? (TResponse)response! : null!;
    }

    public Task<TResponse> GetAsync<TResponse>(string endpoint) where TResponse : class
        => Task.FromResult(Respond<TResponse>("GET", endpoint, null));

    public Task<TResponse> GetAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
        => Task.FromResult(Respond<TResponse>("GET", endpoint, data));

    /// <summary>
    /// The overloads without a result only record the call and never look at the stored responses.
    /// </summary>
    public Task PatchAsync<TRequest>(TRequest data, string endpoint) where TRequest : class
    {
        Calls.Add(("PATCH", endpoint, data));
        return Task.CompletedTask;
    }

    public Task<TResponse> PatchAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
        => Task.FromResult(Respond<TResponse>("PATCH", endpoint, data));

    public Task<TResponse> PostAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
        => Task.FromResult(Respond<TResponse>("POST", endpoint, data));

    public Task PostAsync<TRequest>(TRequest data, string endpoint) where TRequest : class
    {
        Calls.Add(("POST", endpoint, data));
        return Task.CompletedTask;
    }

    public Task<TResponse> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
        => Task.FromResult(Respond<TResponse>("DELETE", endpoint, data));

    public Task<DownloadableFile> GetFileAsync(GetDocumentFileQuery query, string endpoint)
        => Task.FromResult(Respond<DownloadableFile>("GET", endpoint, query));

    /// <summary>
    /// Recorded as POST, while GetExportStreamAsync below records GET, so assertions on the verb
    /// must use these strings.
    /// </summary>
    public Task<DownloadableFile> GetExportAsync<TCommand>(TCommand command, string endpoint) where TCommand : class
        => Task.FromResult(Respond<DownloadableFile>("POST", endpoint, command));

    public Task<Stream> GetExportStreamAsync<TCommand>(TCommand query, string endpoint) where TCommand : class
        => Task.FromResult(Respond<Stream>("GET", endpoint, query));
}
