/*
 * Adapts IDownstreamApi to the portal's handler interface. Every request goes to the downstream
 * API registered under one service name, is sent on behalf of the signed-in user, and uses the
 * caller's endpoint as the relative path. The methods differ in HTTP verb, in whether a body is
 * sent, and in whether the result is JSON, a file or a raw stream. Calls that carry a query
 * serialize the request object with QueryParameterSerializer and append it after '?'. File calls
 * swap in HttpContentFileDeserializer so that binary responses become DownloadableFile instances.
 */
using Microsoft.Identity.Abstractions;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Serialization;
using System.Net.Http;
using System.Security.Claims;

namespace Brateria.DossierManager.Portal.Core.Handlers;

public sealed class MicrosoftIdentityDownstreamApiHandler(IDownstreamApi api) : IDownstreamApiHandler
{
    private readonly IDownstreamApi _api = api;
    /// <summary>
    /// Service name looked up in the downstream API options. Changing it redirects every call this
    /// class makes.
    /// </summary>
    private readonly string _downstreamApiService = "DossierManagerApi";

    public async Task<TResponse> GetAsync<TResponse>(string endpoint) where TResponse : class
    {
        return await _api.CallApiForUserAsync<TResponse>(_downstreamApiService, options =>
        {
            options.HttpMethod = HttpMethod.Get.ToString();
            options.RelativePath = endpoint;
        });
    }

    public async Task<TResponse> GetAsync<TRequest, TResponse>(TRequest data, string endpoint)
        where TRequest : class
        where TResponse : class
    {
        // The request object travels as query-string parameters rather than as a body, since this
        // is a GET.
        string queryParameters = QueryParameterSerializer.SerializeFromEntityWithAttribute(data);
        return await _api.CallApiForUserAsync<TResponse>(_downstreamApiService, options =>
        {
            options.HttpMethod = HttpMethod.Get.ToString();
            // The '?' is appended unconditionally, so an empty serialized query leaves a trailing
            // '?' on the path.
            options.RelativePath = endpoint + "?" + queryParameters;
        });
    }

    public async Task PatchAsync<TRequest>(TRequest data, string endpoint)
    where TRequest : class
    {
        // Uses the PATCH helper that sends the body and returns no response payload to the caller.
        await _api.PatchForUserAsync<TRequest>(_downstreamApiService, data, (options) =>
        {
            options.RelativePath = endpoint;
        });
    }

    public async Task<TResponse> PatchAsync<TRequest, TResponse>(TRequest data, string endpoint)
    where TRequest : class
    where TResponse : class
    {
        return await _api.CallApiForUserAsync<TRequest, TResponse>(_downstreamApiService, data, (options) =>
        {
            options.HttpMethod = HttpMethod.Patch.ToString();
            options.RelativePath = endpoint;
        });
    }

    public async Task<TResponse> PostAsync<TRequest, TResponse>(TRequest data, string endpoint)
    where TRequest : class
    where TResponse : class
    {
        return await _api.CallApiForUserAsync<TRequest, TResponse>(_downstreamApiService, data, (options) =>
        {
            options.HttpMethod = HttpMethod.Post.ToString();
            options.RelativePath = endpoint;
        });
    }

    public async Task PostAsync<TRequest>(TRequest data, string endpoint)
        where TRequest : class
    {
        // Using object as the output type lets the shared call path run while the deserialized
        // response is discarded.
        await _api.CallApiForUserAsync<TRequest, object>(_downstreamApiService, data, (options) =>
        {
            options.HttpMethod = HttpMethod.Post.ToString();
            options.RelativePath = endpoint;
        });
    }

    public async Task<TResponse> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint)
    where TRequest : class
    where TResponse : class
    {
        return await _api.CallApiForUserAsync<TRequest, TResponse>(_downstreamApiService, data, (options) =>
        {
            options.HttpMethod = HttpMethod.Delete.ToString();
            options.RelativePath = endpoint;
        });
    }

    public async Task<DownloadableFile> GetFileAsync(GetDocumentFileQuery query, string endpoint)
    {
        string queryString = QueryParameterSerializer.SerializeFromEntityWithAttribute(query);
        string fullEndpoint = endpoint + "?" + queryString;

        DownloadableFile file = await _api.GetForUserAsync<DownloadableFile>(
            _downstreamApiService,
            options =>
            {
                options.RelativePath = fullEndpoint;
                // Replaces the default JSON deserializer so that the response content is turned
                // into a DownloadableFile.
                options.Deserializer = HttpContentFileDeserializer.DeserializeFromContent;
            }
        );

        return file;
    }

    public async Task<DownloadableFile> GetExportAsync<TCommand>(TCommand command, string endpoint)
    where TCommand : class
    {

        DownloadableFile? result = await _api.PostForUserAsync<TCommand, DownloadableFile>(
            _downstreamApiService,
            command,
            (options) =>
            {
                options.RelativePath = endpoint;
                options.Deserializer = HttpContentFileDeserializer.DeserializeFromContent;
            }
        );

        // The downstream call's result is nullable, so a null is turned into an exception and
        // callers always receive a file.
        if (result == null)
        {
            throw new RequiredPropertyIsNullException(nameof(result));
        }

        return result;
    }

    public async Task<Stream> GetExportStreamAsync<TQuery>(TQuery query, string endpoint) where TQuery : class
    {
        string queryString = QueryParameterSerializer.SerializeFromEntityWithAttribute(query);

        HttpResponseMessage? response = await _api.CallApiForUserAsync(
            _downstreamApiService,
            options =>
            {
                options.HttpMethod = HttpMethod.Get.ToString();
                options.RelativePath = endpoint + "?" + queryString;
            }
        );

        if (response == null)
        {
            throw new RequiredPropertyIsNullException(nameof(response));
        }

        // Throws HttpRequestException for any non-success status before the body is exposed.
        response.EnsureSuccessStatusCode();

        // The caller gets the response's content stream, which this method does not dispose.
        return await response.Content.ReadAsStreamAsync();
    }
}
