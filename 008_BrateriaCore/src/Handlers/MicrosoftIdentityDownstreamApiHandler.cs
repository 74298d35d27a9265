/*
 * Calls the downstream API configured under the service name BrateriaApi through
 * Microsoft.Identity.Web's IDownstreamApi, which supplies the signed-in user's token. Route tokens
 * are filled by DownstreamEndpointPreparer, and the result overrides the configured relative path.
 */
using Microsoft.Identity.Abstractions;
using System.Net.Http.Headers;
using System.Net.Http.Json;

namespace Brateria.Core.Handlers;

public sealed class MicrosoftIdentityDownstreamApiHandler : IDownstreamApiHandler
{
    private readonly IDownstreamApi _api;
    /// <summary>
    /// Names the downstream API configuration used by both calls.
    /// </summary>
    private readonly string _downstreamApiService = "BrateriaApi";

    public MicrosoftIdentityDownstreamApiHandler(IDownstreamApi api)
    {
        _api = api;
    }
    public async Task<TResponse> PostAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
    {
        var preparedEndpoint = DownstreamEndpointPreparer.Prepare(endpoint, data);

        // The request object is still serialized as the POST body, even when the route consumed
        // its properties.
        return await _api.CallApiForUserAsync<TRequest, TResponse>(_downstreamApiService, data, options =>
        {
            // HttpMethod.Post.ToString() yields "POST", the string form these options take.
            options.HttpMethod = HttpMethod.Post.ToString();
            options.RelativePath = preparedEndpoint.Endpoint;
        });
    }

    public async Task<TResponse> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
    {
        var preparedEndpoint = DownstreamEndpointPreparer.Prepare(endpoint, data);

        return await _api.DeleteForUserAsync<TRequest, TResponse>(_downstreamApiService, data, options =>
        {
            options.RelativePath = preparedEndpoint.Endpoint;

            if (preparedEndpoint.AllRequestDataConsumed)
            {
                // The route consumed every request property. Avoid Microsoft.Identity.Web
                // adding an empty JSON body or a body containing only properties already
                // expressed in the path/query string.
                options.Serializer = _ => null;
            }
        });
    }
}
