// Stand-in for Microsoft.Identity.Web.DownstreamApi's IDownstreamApi implementation: calls the
// named downstream service over HttpClient; not the vendor's code.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Microsoft.Identity.Abstractions;

namespace Microsoft.Identity.Web;

/// <summary>
/// Each call takes the options bound for the service name (BaseUrl, RelativePath, Scopes …),
/// lets the caller override them, and sends the request through the HttpClient named after the
/// service. When Scopes are set, the Authorization header comes from the registered
/// <see cref="IAuthorizationHeaderProvider"/> (user token, or app token for the *ForApp calls and
/// RequestAppToken). The input goes as JSON unless a Serializer is set; the answer is read as JSON
/// unless a Deserializer is set. A non-success answer throws <see cref="HttpRequestException"/>
/// with the status and body, except where the caller asks for the <see cref="HttpResponseMessage"/>
/// itself.
/// </summary>
internal sealed class DownstreamApi(
    IHttpClientFactory httpClientFactory,
    IOptionsMonitor<DownstreamApiOptions> namedOptions,
    IServiceProvider serviceProvider) : IDownstreamApi
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    // ---- options --------------------------------------------------------------------------

    private DownstreamApiOptions Options(string? serviceName, Action<DownstreamApiOptions>? optionsOverride)
    {
        var options = serviceName == null ? new DownstreamApiOptions() : namedOptions.Get(serviceName).Clone();
        optionsOverride?.Invoke(options);
        return options;
    }

    private DownstreamApiOptions Options(string? serviceName, Action<DownstreamApiOptionsReadOnlyHttpMethod>? optionsOverride,
        HttpMethod method)
    {
        var bound = serviceName == null ? new DownstreamApiOptions() : namedOptions.Get(serviceName);
        var options = new DownstreamApiOptionsReadOnlyHttpMethod(bound, method.Method);
        optionsOverride?.Invoke(options);
        return options;
    }

    private static string MethodOf(DownstreamApiOptions options)
        => string.IsNullOrEmpty(options.HttpMethod) ? HttpMethod.Get.Method : options.HttpMethod;

    // ---- sending --------------------------------------------------------------------------

    private static Uri BuildUri(DownstreamApiOptions options)
    {
        var path = options.RelativePath ?? string.Empty;
        var text = string.IsNullOrEmpty(options.BaseUrl)
            ? path
            : options.BaseUrl.TrimEnd('/') + (path.Length == 0 ? "" : "/" + path.TrimStart('/'));

        if (options.ExtraQueryParameters is { Count: > 0 } extra)
        {
            var query = string.Join("&", extra.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            text += (text.Contains('?') ? (text.EndsWith('?') || text.EndsWith('&') ? "" : "&") : "?") + query;
        }

        return new Uri(text, UriKind.RelativeOrAbsolute);
    }

    private async Task<HttpResponseMessage> SendAsync(string? serviceName, DownstreamApiOptions options, string method,
        bool appToken, ClaimsPrincipal? user, HttpContent? content, CancellationToken cancellationToken)
    {
        var request = new HttpRequestMessage(new HttpMethod(method), BuildUri(options)) { Content = content };

        if (options.ExtraHeaderParameters != null)
        {
            foreach (var header in options.ExtraHeaderParameters)
                request.Headers.TryAddWithoutValidation(header.Key, header.Value);
        }

        if (!string.IsNullOrEmpty(options.AcceptHeader))
            request.Headers.Accept.ParseAdd(options.AcceptHeader);

        options.OnBeforeAuthHeaderCreation?.Invoke(request);
        var scopes = options.Scopes?.ToList() ?? [];
        if (scopes.Count > 0)
        {
            // The header provider is looked up here only when Scopes are set, so calls without
            // Scopes work with no token acquisition registered. The library's DownstreamApi takes
            // an IAuthorizationHeaderProvider in its constructor and cannot be created without
            // one.
            var headerProvider = serviceProvider.GetService<IAuthorizationHeaderProvider>()
                ?? throw new InvalidOperationException(
                    "Scopes are set for the downstream API but no token acquisition is registered " +
                    "(EnableTokenAcquisitionToCallDownstreamApi).");
            var authorization = appToken || options.RequestAppToken
                ? await headerProvider.CreateAuthorizationHeaderForAppAsync(scopes[0], options, cancellationToken)
                : await headerProvider.CreateAuthorizationHeaderForUserAsync(scopes, options, user, cancellationToken);
            request.Headers.TryAddWithoutValidation("Authorization", authorization);
        }
        options.OnAfterAuthHeaderCreation?.Invoke(request);
        options.CustomizeHttpRequestMessage?.Invoke(request);

        var client = string.IsNullOrEmpty(serviceName) ? httpClientFactory.CreateClient() : httpClientFactory.CreateClient(serviceName);
        return await client.SendAsync(request, cancellationToken);
    }

    private static HttpContent? Body<TInput>(TInput input, DownstreamApiOptions options, JsonTypeInfo<TInput>? typeInfo)
    {
        if (options.Serializer != null)
            return options.Serializer(input!);
        if (input is null)
            return null;
        if (input is HttpContent content)
            return content;

        var mediaType = new MediaTypeHeaderValue(string.IsNullOrEmpty(options.ContentType) ? "application/json" : options.ContentType);
        return typeInfo != null
            ? JsonContent.Create(input, typeInfo, mediaType)
            : JsonContent.Create(input, mediaType, JsonOptions);
    }

    private static async Task EnsureSuccessAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode) return;
        var body = await response.Content.ReadAsStringAsync(cancellationToken);
        throw new HttpRequestException(
            $"The downstream API answered {(int)response.StatusCode} {response.ReasonPhrase}: {body}", null, response.StatusCode);
    }

    private static async Task<TOutput?> ReadAsync<TOutput>(HttpResponseMessage response, DownstreamApiOptions options,
        JsonTypeInfo<TOutput>? typeInfo, CancellationToken cancellationToken) where TOutput : class
    {
        if (typeof(TOutput) == typeof(HttpResponseMessage))
            return (TOutput)(object)response;

        await EnsureSuccessAsync(response, cancellationToken);

        if (options.Deserializer != null)
            return (TOutput?)options.Deserializer(response.Content);
        if (typeof(TOutput) == typeof(HttpContent))
            return (TOutput)(object)response.Content;

        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        if (typeof(TOutput) == typeof(string))
            return (TOutput)(object)text;
        if (string.IsNullOrWhiteSpace(text))
            return null;

        return typeInfo != null ? JsonSerializer.Deserialize(text, typeInfo) : JsonSerializer.Deserialize<TOutput>(text, JsonOptions);
    }

    private async Task<TOutput?> CallAsync<TInput, TOutput>(string? serviceName, DownstreamApiOptions options, string method,
        bool appToken, TInput input, JsonTypeInfo<TInput>? inputTypeInfo, JsonTypeInfo<TOutput>? outputTypeInfo,
        ClaimsPrincipal? user, CancellationToken cancellationToken) where TOutput : class
    {
        var response = await SendAsync(serviceName, options, method, appToken, user, Body(input, options, inputTypeInfo), cancellationToken);
        return await ReadAsync(response, options, outputTypeInfo, cancellationToken);
    }

    private async Task<TOutput?> CallAsync<TOutput>(string? serviceName, DownstreamApiOptions options, string method,
        bool appToken, JsonTypeInfo<TOutput>? outputTypeInfo, ClaimsPrincipal? user, CancellationToken cancellationToken)
        where TOutput : class
    {
        var response = await SendAsync(serviceName, options, method, appToken, user, null, cancellationToken);
        return await ReadAsync(response, options, outputTypeInfo, cancellationToken);
    }

    private async Task SendOnlyAsync<TInput>(string? serviceName, DownstreamApiOptions options, string method, bool appToken,
        TInput input, JsonTypeInfo<TInput>? inputTypeInfo, ClaimsPrincipal? user, CancellationToken cancellationToken)
    {
        using var response = await SendAsync(serviceName, options, method, appToken, user, Body(input, options, inputTypeInfo), cancellationToken);
        await EnsureSuccessAsync(response, cancellationToken);
    }

    // ---- raw calls ------------------------------------------------------------------------

    public Task<HttpResponseMessage> CallApiAsync(DownstreamApiOptions downstreamApiOptions, ClaimsPrincipal? user = null,
        HttpContent? content = null, CancellationToken cancellationToken = default)
        => SendAsync(null, downstreamApiOptions, MethodOf(downstreamApiOptions), false, user, content, cancellationToken);

    public Task<HttpResponseMessage> CallApiAsync(string? serviceName, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, HttpContent? content = null, CancellationToken cancellationToken = default)
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return SendAsync(serviceName, options, MethodOf(options), false, user, content, cancellationToken);
    }

    public Task<HttpResponseMessage> CallApiForUserAsync(string? serviceName, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, HttpContent? content = null, CancellationToken cancellationToken = default)
        => CallApiAsync(serviceName, downstreamApiOptionsOverride, user, content, cancellationToken);

    public Task<HttpResponseMessage> CallApiForAppAsync(string? serviceName, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        HttpContent? content = null, CancellationToken cancellationToken = default)
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return SendAsync(serviceName, options, MethodOf(options), true, null, content, cancellationToken);
    }

    // ---- typed calls with the method in the options ---------------------------------------

    public Task<TOutput?> CallApiForUserAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync<TInput, TOutput>(serviceName, options, MethodOf(options), false, input, null, null, user, cancellationToken);
    }

    public Task<TOutput?> CallApiForUserAsync<TOutput>(string serviceName, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync<TOutput>(serviceName, options, MethodOf(options), false, null, user, cancellationToken);
    }

    public Task<TOutput?> CallApiForAppAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync<TInput, TOutput>(serviceName, options, MethodOf(options), true, input, null, null, null, cancellationToken);
    }

    public Task<TOutput?> CallApiForAppAsync<TOutput>(string serviceName, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync<TOutput>(serviceName, options, MethodOf(options), true, null, null, cancellationToken);
    }

    public Task<TOutput?> CallApiForUserAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync(serviceName, options, MethodOf(options), false, input, inputJsonTypeInfo, outputJsonTypeInfo, user, cancellationToken);
    }

    public Task<TOutput?> CallApiForUserAsync<TOutput>(string serviceName, JsonTypeInfo<TOutput> outputJsonTypeInfo,
        Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync(serviceName, options, MethodOf(options), false, outputJsonTypeInfo, user, cancellationToken);
    }

    public Task<TOutput?> CallApiForAppAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync(serviceName, options, MethodOf(options), true, input, inputJsonTypeInfo, outputJsonTypeInfo, null, cancellationToken);
    }

    public Task<TOutput?> CallApiForAppAsync<TOutput>(string serviceName, JsonTypeInfo<TOutput> outputJsonTypeInfo,
        Action<DownstreamApiOptions>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
    {
        var options = Options(serviceName, downstreamApiOptionsOverride);
        return CallAsync(serviceName, options, MethodOf(options), true, outputJsonTypeInfo, null, cancellationToken);
    }

    // ---- GET ------------------------------------------------------------------------------

    public Task<TOutput?> GetForUserAsync<TOutput>(string? serviceName, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", false, null, user, cancellationToken);

    public Task<TOutput?> GetForUserAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", false, input, null, null, user, cancellationToken);

    public Task<TOutput?> GetForAppAsync<TOutput>(string? serviceName, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", true, null, null, cancellationToken);

    public Task<TOutput?> GetForAppAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", true, input, null, null, null, cancellationToken);

    public Task<TOutput?> GetForUserAsync<TOutput>(string? serviceName, JsonTypeInfo<TOutput> outputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", false, outputJsonTypeInfo, user, cancellationToken);

    public Task<TOutput?> GetForUserAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", false, input, inputJsonTypeInfo, outputJsonTypeInfo, user, cancellationToken);

    public Task<TOutput?> GetForAppAsync<TOutput>(string? serviceName, JsonTypeInfo<TOutput> outputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", true, outputJsonTypeInfo, null, cancellationToken);

    public Task<TOutput?> GetForAppAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Get), "GET", true, input, inputJsonTypeInfo, outputJsonTypeInfo, null, cancellationToken);

    // ---- POST -------------------------------------------------------------------

    public Task PostForUserAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", false, input, null, user, cancellationToken);

    public Task<TOutput?> PostForUserAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", false, input, null, null, user, cancellationToken);

    public Task PostForAppAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", true, input, null, null, cancellationToken);

    public Task<TOutput?> PostForAppAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", true, input, null, null, null, cancellationToken);

    public Task PostForUserAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", false, input, inputJsonTypeInfo, user, cancellationToken);

    public Task<TOutput?> PostForUserAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", false, input, inputJsonTypeInfo, outputJsonTypeInfo, user, cancellationToken);

    public Task PostForAppAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", true, input, inputJsonTypeInfo, null, cancellationToken);

    public Task<TOutput?> PostForAppAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Post), "POST", true, input, inputJsonTypeInfo, outputJsonTypeInfo, null, cancellationToken);

    // ---- PUT --------------------------------------------------------------------

    public Task PutForUserAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", false, input, null, user, cancellationToken);

    public Task<TOutput?> PutForUserAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", false, input, null, null, user, cancellationToken);

    public Task PutForAppAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", true, input, null, null, cancellationToken);

    public Task<TOutput?> PutForAppAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", true, input, null, null, null, cancellationToken);

    public Task PutForUserAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", false, input, inputJsonTypeInfo, user, cancellationToken);

    public Task<TOutput?> PutForUserAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", false, input, inputJsonTypeInfo, outputJsonTypeInfo, user, cancellationToken);

    public Task PutForAppAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", true, input, inputJsonTypeInfo, null, cancellationToken);

    public Task<TOutput?> PutForAppAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Put), "PUT", true, input, inputJsonTypeInfo, outputJsonTypeInfo, null, cancellationToken);

    // ---- PATCH ------------------------------------------------------------------

    public Task PatchForUserAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", false, input, null, user, cancellationToken);

    public Task<TOutput?> PatchForUserAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", false, input, null, null, user, cancellationToken);

    public Task PatchForAppAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", true, input, null, null, cancellationToken);

    public Task<TOutput?> PatchForAppAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", true, input, null, null, null, cancellationToken);

    public Task PatchForUserAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", false, input, inputJsonTypeInfo, user, cancellationToken);

    public Task<TOutput?> PatchForUserAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", false, input, inputJsonTypeInfo, outputJsonTypeInfo, user, cancellationToken);

    public Task PatchForAppAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", true, input, inputJsonTypeInfo, null, cancellationToken);

    public Task<TOutput?> PatchForAppAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Patch), "PATCH", true, input, inputJsonTypeInfo, outputJsonTypeInfo, null, cancellationToken);

    // ---- DELETE -----------------------------------------------------------------

    public Task DeleteForUserAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", false, input, null, user, cancellationToken);

    public Task<TOutput?> DeleteForUserAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", false, input, null, null, user, cancellationToken);

    public Task DeleteForAppAsync<TInput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", true, input, null, null, cancellationToken);

    public Task<TOutput?> DeleteForAppAsync<TInput, TOutput>(string? serviceName, TInput input,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        where TOutput : class
        => CallAsync<TInput, TOutput>(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", true, input, null, null, null, cancellationToken);

    public Task DeleteForUserAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, ClaimsPrincipal? user = null,
        CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", false, input, inputJsonTypeInfo, user, cancellationToken);

    public Task<TOutput?> DeleteForUserAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        ClaimsPrincipal? user = null, CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", false, input, inputJsonTypeInfo, outputJsonTypeInfo, user, cancellationToken);

    public Task DeleteForAppAsync<TInput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null, CancellationToken cancellationToken = default)
        => SendOnlyAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", true, input, inputJsonTypeInfo, null, cancellationToken);

    public Task<TOutput?> DeleteForAppAsync<TInput, TOutput>(string? serviceName, TInput input, JsonTypeInfo<TInput> inputJsonTypeInfo,
        JsonTypeInfo<TOutput> outputJsonTypeInfo, Action<DownstreamApiOptionsReadOnlyHttpMethod>? downstreamApiOptionsOverride = null,
        CancellationToken cancellationToken = default) where TOutput : class
        => CallAsync(serviceName, Options(serviceName, downstreamApiOptionsOverride, HttpMethod.Delete), "DELETE", true, input, inputJsonTypeInfo, outputJsonTypeInfo, null, cancellationToken);
}
