/*
 * Calls a downstream API over a named HttpClient, authenticating each call with a bearer token.
 * The token comes from an AcquireTokenCommand sent through MediatR and built from the current
 * request's user claims. Every call creates the client and fetches a token first. It then prepares
 * the endpoint, sends the request, throws on a non-success status and deserializes the body
 * case-insensitively into TResponse.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Brateria.Core.Settings;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.Configuration;

namespace Brateria.Core.Handlers;

public sealed class InternalIdentityDownstreamApiHandler : IDownstreamApiHandler
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly AuthenticationSettings _authenticationSettings;
    private readonly IConfiguration _configuration;
    private readonly ISender _sender;

    public InternalIdentityDownstreamApiHandler(
        IHttpClientFactory httpClientFactory,
        IHttpContextAccessor httpContextAccessor,
        AuthenticationSettings authenticationSettings,
        IConfiguration configuration,
        ISender sender)
    {
        _httpClientFactory = httpClientFactory;
        _httpContextAccessor = httpContextAccessor;
        _authenticationSettings = authenticationSettings;
        _configuration = configuration;
        _sender = sender;
    }

    private async ValueTask<HttpClient> CreateClient()
    {
        var client = _httpClientFactory.CreateClient("BrateriaApi");
        var user = _httpContextAccessor.HttpContext!.User;

        // The token request reads single claims of fixed types from the mapped list and collects
        // every Groups claim, so a user with no groups sends an empty list.
        var claims = _authenticationSettings.TryMapClaims(user).ToList();
        var command = new AcquireTokenCommand
        {
            Request = new AcquireTokenRequest
            {
                IdentityProviderTenantId = new Guid(claims.FirstOrDefault(c => c.Type == "IdentityProviderTenantId")!.Value),
                UserUniqueIdentifier = claims.FirstOrDefault(c => c.Type == "UserUniqueIdentifier")!.Value,
                UserName = claims.FirstOrDefault(c => c.Type == "UserName")!.Value,
                Groups = claims.Where(c => c.Type == "Groups").Select(c => c.Value).ToList()
            }
        };

        var result = await _sender.Send(command);
        // The header is set on this client's DefaultRequestHeaders, so it applies to every request
        // sent with this client.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", result.BearerToken);

        return client;
    }

    public async Task<TResponse> PostAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
    {
        var client = await CreateClient();
        // Unlike DeleteAsync, POST always sends a body, even when the route consumed all request
        // data.
        var preparedEndpoint = DownstreamEndpointPreparer.Prepare(endpoint, data);
        var request = new HttpRequestMessage(HttpMethod.Post, preparedEndpoint.Endpoint);

        // A multipart payload is sent as-is, and any other request type is serialized to a UTF-8
        // JSON body.
        if (typeof(TRequest) == typeof(MultipartFormDataContent))
        {
            request.Content = data as MultipartFormDataContent;
        }
        else
        {
            request.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
        }

        var response = await client.SendAsync(request);
        // Throws HttpRequestException on a non-2xx status before the body is read, so error
        // responses never reach deserialization.
        response.EnsureSuccessStatusCode();

        // Case-insensitive matching lets camelCase JSON fill PascalCase response properties.
        return JsonSerializer.Deserialize<TResponse>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
    }

    public async Task<TResponse> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint) where TRequest : class where TResponse : class
    {
        var client = await CreateClient();
        var preparedEndpoint = DownstreamEndpointPreparer.Prepare(endpoint, data);
        var request = new HttpRequestMessage(HttpMethod.Delete, preparedEndpoint.Endpoint);

        // When the route already carried every non-null request property, the DELETE goes without
        // a body. Otherwise the body follows the same rules as PostAsync.
        if (preparedEndpoint.AllRequestDataConsumed)
        {
            request.Content = null;
        }
        else if (typeof(TRequest) == typeof(MultipartFormDataContent))
        {
            request.Content = data as MultipartFormDataContent;
        }
        else
        {
            request.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
        }

        var response = await client.SendAsync(request);
        response.EnsureSuccessStatusCode();

        return JsonSerializer.Deserialize<TResponse>(await response.Content.ReadAsStringAsync(), new JsonSerializerOptions { PropertyNameCaseInsensitive = true })!;
    }
}
