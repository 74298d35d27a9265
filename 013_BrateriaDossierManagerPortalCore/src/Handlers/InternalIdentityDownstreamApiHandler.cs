/*
 * Sends authenticated HTTP calls from the portal to a downstream API on behalf of the current web
 * user. Before every public call, EnsureTokenAsync posts the user's mapped claims and an API key
 * to the users service's AcquireToken endpoint. It caches the returned bearer token with its JWT
 * expiry and sets it as the default Authorization header on the one HttpClient this instance
 * holds. Each verb method then sends JSON (or multipart content for POST and DELETE) and
 * deserializes the reply case-insensitively. Any non-success status goes to
 * HandleErrorResponseAsync, which audits 401/403 replies and throws DownstreamApiException with
 * any ProblemDetails found in the body.
 */
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Contracts.V1.Document.Query;
using Brateria.DossierManager.Portal.Core.Authentication;
using Brateria.DossierManager.Portal.Core.Exceptions;
using Brateria.DossierManager.Portal.Core.Files.Download;
using Brateria.DossierManager.Portal.Core.Security.Services;
using Brateria.DossierManager.Portal.Core.Serialization;
using Brateria.DossierManager.Security;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Portal.Core.Handlers;

public sealed class InternalIdentityDownstreamApiHandler : IDownstreamApiHandler
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly AuthenticationSettings _authenticationSettings;
    private readonly SecretConfigurationManager _secretConfigurationManager;
    private readonly ILogger<InternalIdentityDownstreamApiHandler> _logger;
    private readonly ISecurityAuditService _securityAuditService;
    /// <summary>
    /// Created once in the constructor, so the token cache and the Authorization default header
    /// below live exactly as long as this instance; relative endpoints passed to the public methods
    /// resolve against its BaseAddress.
    /// </summary>
    private readonly HttpClient _client;

    /// <summary>
    /// Case-insensitive matching lets camelCase JSON from the downstream API bind to PascalCase
    /// response types; it is used for success bodies and for ProblemDetails.
    /// </summary>
    private static readonly JsonSerializerOptions _jsonOptions = new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Token cache shared by every call on this instance; a null expiration counts as expired, so
    /// the first call always acquires a token.
    /// </summary>
    private string? _bearerToken;
    private DateTime? _bearerTokenExpiration;

    public InternalIdentityDownstreamApiHandler(IHttpClientFactory httpClientFactory, IHttpContextAccessor httpContextAccessor,
        AuthenticationSettings authenticationSettings, SecretConfigurationManager secretConfigurationManager,
        ILogger<InternalIdentityDownstreamApiHandler> logger, ISecurityAuditService securityAuditService)
    {
        _httpClientFactory = httpClientFactory;
        _httpContextAccessor = httpContextAccessor;
        _authenticationSettings = authenticationSettings;
        _secretConfigurationManager = secretConfigurationManager;
        _logger = logger;
        _securityAuditService = securityAuditService;
        _client = _httpClientFactory.CreateClient("DossierManagerApi");
    }

    /// <summary>
    /// Acquires a token only when none is cached or the cached one has passed its exp time. Any
    /// failure, including a missing HttpContext, is recorded in the security audit with the user id
    /// if one is available. The original exception is then rethrown to the calling verb method.
    /// </summary>
    private async Task EnsureTokenAsync()
    {
        if (_bearerToken is null || IsTokenExpired())
        {
            try
            {
                var httpContext = _httpContextAccessor.HttpContext;
                // Outside an HTTP request there is no user to act for, so a token cannot be built
                // at all.
                if (httpContext is null)
                {
                    _logger.LogError("HttpContext is null when attempting to acquire token. " +
                        "The user session may have expired or the service is being used outside of an HTTP request scope.");
                    throw new HttpContextNotAvailableException();
                }

                _bearerToken = await AcquireTokenAsync(httpContext.User);
                _bearerTokenExpiration = GetTokenExpiration(_bearerToken);
                // Must follow the assignment above: all later SendAsync calls on _client read this
                // default header, which is how the verb methods authenticate without setting
                // headers themselves.
                _client.DefaultRequestHeaders.Authorization = new("Bearer", _bearerToken);

                // Log with user information for better tracing
                string? userId = null;
                var principal = httpContext.User;
                if (principal is not null)
                {
                    var uniqueIdClaim = principal.FindFirst("UserUniqueIdentifier");
                    if (uniqueIdClaim is not null)
                        userId = uniqueIdClaim.Value;
                }

                if (!string.IsNullOrEmpty(userId) && _bearerToken is not null && _logger.IsEnabled(LogLevel.Debug))
                {
                    _logger.LogDebug("Token acquired for user: {UserId}", userId);
                }
            }
            catch (Exception ex)
            {
                // Log with user information for better tracing
                string? userId = null;
                // HttpContext may itself be the missing piece here, so the null-conditional keeps
                // this audit lookup from throwing a second exception that would hide the first.
                if (_httpContextAccessor.HttpContext?.User is { } principal)
                {
                    var uniqueIdClaim = principal.FindFirst("UserUniqueIdentifier");
                    if (uniqueIdClaim is not null)
                        userId = uniqueIdClaim.Value;
                }
                
                _securityAuditService.LogTokenAcquisitionFailure(ex.Message, userId);
                // A bare rethrow keeps the original exception type and stack, so callers still see
                // UserSessionExpiredException, HttpRequestException and so on.
                throw;
            }
        }
    }

    private bool IsTokenExpired()
    {
        // A token is reused right up to the instant its exp passes; once UtcNow reaches that time
        // the next call fetches a new one.
        return _bearerTokenExpiration is not null ? _bearerTokenExpiration <= DateTime.UtcNow : true;
    }

    /// <summary>
    /// ReadJwtToken only parses the token here, to read its exp claim. A token without exp throws,
    /// and that exception reaches the audit in EnsureTokenAsync.
    /// </summary>
    private static DateTime GetTokenExpiration(string token)
    {
        var handler = new JwtSecurityTokenHandler();
        var jwt = handler.ReadJwtToken(token);

        var expClaim = jwt.Claims.FirstOrDefault(c => c.Type == "exp");
        if (expClaim is null || string.IsNullOrEmpty(expClaim.Value))
        {
            throw new InvalidOperationException("Token does not contain an 'exp' claim.");
        }

        // exp is seconds since the Unix epoch, so a value of "3600" becomes one hour after the
        // epoch in UTC. A non-numeric value makes long.Parse throw FormatException.
        return DateTimeOffset.FromUnixTimeSeconds(long.Parse(expClaim.Value, new CultureInfo("NL-nl"))).UtcDateTime;
    }

    private async Task<string> AcquireTokenAsync(ClaimsPrincipal user)
    {
        // Every claim lookup below searches the list returned by TryMapClaims, not the principal's
        // own claims.
        var claims = _authenticationSettings.TryMapClaims(user).ToList();
        var userUniqueIdentifier = GetClaimValue(claims, "UserUniqueIdentifier");
        var userName = GetClaimValue(claims, "UserName");

        // The handler can run for requests that don't carry a user identity (e.g., /secure/api/system/status).
        // Fail with a clear error instead of POSTing a token request without identifier/username, which would
        // otherwise surface as a downstream 400 via EnsureSuccessStatusCode.
        EnsureUserIdentityIsPresent(user, userUniqueIdentifier, userName);

        var apiKey = _secretConfigurationManager.GetSecret("ApiKey");
        // The tenant id must be present and a valid GUID, otherwise InvalidOperationException or
        // FormatException is thrown. Groups collects the value of every "Groups" claim and may be
        // empty.
        var tokenCommand = JsonSerializer.Serialize(new AcquireTokenCommand
        {
            Request = new AcquireTokenRequest
            {
                IdentityProviderTenantId = Guid.Parse(GetClaimValue(claims, "IdentityProviderTenantId")
                    ?? throw new InvalidOperationException("IdentityProviderTenantId claim not found")),
                UserUniqueIdentifier = userUniqueIdentifier,
                UserName = userName,
                Groups = [.. claims
                    .Where(c => c.Type == "Groups")
                    .Select(c => c.Value)]
            }
        });
        // Built by string concatenation, so the BaseAddress must end in a slash for the path to
        // join. With no BaseAddress the bare relative string makes the Uri constructor throw
        // UriFormatException.
        var uri = new Uri(_client.BaseAddress?.ToString() + "api/users/v1/user/AcquireToken");
        using var request = new HttpRequestMessage(HttpMethod.Post, uri)
        {
            Content = new StringContent(tokenCommand, Encoding.UTF8, "application/json")
        };
        // The API key goes on this token request only; the data calls carry the bearer token
        // instead.
        request.Headers.Add("X-API-key", apiKey);

        var response = await _client.SendAsync(request).ConfigureAwait(false);
        if (response.IsSuccessStatusCode)
        {
            // ReadFromJsonAsync uses web defaults, so a camelCase bearerToken property binds. A
            // body without the token ends in InvalidOperationException on the next line.
            var tokenResponse = await response.Content.ReadFromJsonAsync<AcquireTokenResponse>();
            _bearerToken = tokenResponse?.BearerToken;
            return tokenResponse?.BearerToken ?? throw new InvalidOperationException("Bearer token was not found in response.");
        }

        var errorContent = await response.Content.ReadAsStringAsync();
        // The status code travels both in the message text and in the exception's StatusCode
        // property, and the downstream error body is included for diagnosis.
        throw new HttpRequestException($"Error acquiring token (HTTP {(int)response.StatusCode} {response.StatusCode}): {errorContent}", null, response.StatusCode);
    }

    /// <summary>
    /// Passes only when the principal is authenticated and both identifiers are non-blank;
    /// whitespace-only values count as missing. An unauthenticated principal throws
    /// UserSessionExpiredException. An authenticated one that lacks a value throws
    /// UserIdentityClaimsMissingException.
    /// </summary>
    private void EnsureUserIdentityIsPresent(ClaimsPrincipal? user, string? userUniqueIdentifier, string? userName)
    {
        var userIsAuthenticated = user?.Identity?.IsAuthenticated is true;

        if (userIsAuthenticated && !string.IsNullOrWhiteSpace(userUniqueIdentifier) && !string.IsNullOrWhiteSpace(userName))
            return;

        // Helps diagnose a misconfigured claim mapping: the cookie/header may be authenticated but
        // the expected claim types (UserUniqueIdentifier / UserName) are missing from the principal.
        if (_logger.IsEnabled(LogLevel.Warning))
        {
            // Only the distinct claim types are logged, never claim values, and the list is built
            // only when Warning logging is enabled.
            var principalClaimTypes = user is null
                ? string.Empty
                : string.Join(", ", user.Claims.Select(c => c.Type).Distinct(StringComparer.Ordinal));
            _logger.LogWarning(
                "Token acquisition skipped: no authenticated user identity available " +
                "(authenticated: {IsAuthenticated}, UserUniqueIdentifier mapped: {HasUserUniqueIdentifier}, UserName mapped: {HasUserName}). " +
                "Claim types on the principal: {PrincipalClaimTypes}",
                userIsAuthenticated, !string.IsNullOrWhiteSpace(userUniqueIdentifier), !string.IsNullOrWhiteSpace(userName), principalClaimTypes);
        }

        if (!userIsAuthenticated)
            throw new UserSessionExpiredException();

        throw new UserIdentityClaimsMissingException();
    }

    /// <summary>
    /// Never returns normally; it always ends by throwing. The verb methods rely on this, so the
    /// deserialization that follows their status check only ever sees a success body. The body is
    /// read here only when the caller did not already read it.
    /// </summary>
    private async Task HandleErrorResponseAsync(HttpResponseMessage response, string endpoint, string? responseContent = null)
    {
        responseContent ??= await response.Content.ReadAsStringAsync();
        _logger.LogError("Downstream call to {Endpoint} failed with status code {StatusCode}. Body: {Body}", endpoint, response.StatusCode, responseContent);

        LogUnauthorizedAccess(response, endpoint);
        
        ProblemDetails? problemDetails = null;
        try
        {
            // A body that is not JSON is logged at Debug and leaves problemDetails null; the
            // exception still carries the raw content and status code.
            problemDetails = JsonSerializer.Deserialize<ProblemDetails>(responseContent, _jsonOptions);
        }
        catch (Exception ex)
        {
            if (_logger.IsEnabled(LogLevel.Debug))
            {
                _logger.LogDebug(ex, "Failed to deserialize error response into ProblemDetails for endpoint {Endpoint}", endpoint);
            }
        }

        throw new DownstreamApiException(response.StatusCode, problemDetails, responseContent);
    }

    /// <summary>
    /// Every public method follows the same order: ensure the token, send, read the body, throw on
    /// a failure status, then deserialize. An empty success body, such as a 204 reply, makes
    /// JsonSerializer.Deserialize throw JsonException.
    /// </summary>
    public async Task<TResponse?> GetAsync<TResponse>(string endpoint) where TResponse : class
    {
        await EnsureTokenAsync();

        var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        return JsonSerializer.Deserialize<TResponse>(responseContent, _jsonOptions);
    }

    public async Task<TResponse?> GetAsync<TRequest, TResponse>(TRequest data, string endpoint)
        where TRequest : class
        where TResponse : class
    {
        await EnsureTokenAsync();

        // Builds the query from data's attributed properties; "?" is always appended, even when
        // the serialized string is empty.
        var queryString = QueryParameterSerializer.SerializeFromEntityWithAttribute(data);

        var request = new HttpRequestMessage(HttpMethod.Get, endpoint + "?" + queryString);
        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        return JsonSerializer.Deserialize<TResponse>(responseContent, _jsonOptions);
    }

    /// <summary>
    /// No response body is expected, but it is still read so a failure status can be passed with
    /// its content to the error handler.
    /// </summary>
    public async Task PatchAsync<TRequest>(TRequest data, string endpoint) where TRequest : class
    {
        await EnsureTokenAsync();

        var request = new HttpRequestMessage(HttpMethod.Patch, endpoint)
        {
            Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json")
        };
        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }
    }

    public async Task<TResponse?> PatchAsync<TRequest, TResponse>(TRequest data, string endpoint)
        where TRequest : class
        where TResponse : class
    {
        await EnsureTokenAsync();

        var request = new HttpRequestMessage(HttpMethod.Patch, endpoint)
        {
            Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json")
        };
        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        return JsonSerializer.Deserialize<TResponse>(responseContent, _jsonOptions);
    }

    public async Task<TResponse?> PostAsync<TRequest, TResponse>(TRequest data, string endpoint)
        where TRequest : class
        where TResponse : class
    {
        await EnsureTokenAsync();

        var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        // The check uses the declared generic type. Multipart content is passed through as-is only
        // when TRequest is exactly MultipartFormDataContent; a subclass, or one passed as a base
        // type, is JSON-serialized instead.
        if (typeof(TRequest) == typeof(MultipartFormDataContent))
        {
            request.Content = data as MultipartFormDataContent;
        }
        else
        {
            request.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
        }

        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        return JsonSerializer.Deserialize<TResponse>(responseContent, _jsonOptions);
    }

    public async Task PostAsync<TRequest>(TRequest data, string endpoint) where TRequest : class
    {
        await EnsureTokenAsync();

        var request = new HttpRequestMessage(HttpMethod.Post, endpoint);
        if (typeof(TRequest) == typeof(MultipartFormDataContent))
        {
            request.Content = data as MultipartFormDataContent;
        }
        else
        {
            request.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
        }

        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }
    }

    public async Task<TResponse?> DeleteAsync<TRequest, TResponse>(TRequest data, string endpoint)
        where TRequest : class
        where TResponse : class
    {
        await EnsureTokenAsync();

        // DELETE here carries a request body, serialized the same way as in the POST methods.
        var request = new HttpRequestMessage(HttpMethod.Delete, endpoint);
        if (typeof(TRequest) == typeof(MultipartFormDataContent))
        {
            request.Content = data as MultipartFormDataContent;
        }
        else
        {
            request.Content = new StringContent(JsonSerializer.Serialize(data), Encoding.UTF8, "application/json");
        }

        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        return JsonSerializer.Deserialize<TResponse>(responseContent, _jsonOptions);
    }

    public async Task<DownloadableFile?> GetFileAsync(GetDocumentFileQuery query, string endpoint)
    {
        await EnsureTokenAsync();

        var queryString = QueryParameterSerializer.SerializeFromEntityWithAttribute(query);
        var requestUrl = endpoint + "?" + queryString;

        var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
        // Without a completion option, SendAsync buffers the whole reply, so reading it as a
        // string first still leaves response.Content readable by the file deserializer below.
        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            // The endpoint passed for logging excludes the query string, so query values do not
            // appear in error logs or audit entries.
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        // Unlike GetExportAsync, a null result here is returned to the caller rather than thrown.
        return HttpContentFileDeserializer.DeserializeFromContent(response.Content);
    }

    public async Task<DownloadableFile?> GetExportAsync<TCommand>(TCommand command, string endpoint) where TCommand : class
    {
        await EnsureTokenAsync();

        var requestContent = new StringContent(JsonSerializer.Serialize(command), Encoding.UTF8, "application/json");
        var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
        {
            Content = requestContent
        };
        var response = await _client.SendAsync(request);
        var responseContent = await response.Content.ReadAsStringAsync();

        if (!response.IsSuccessStatusCode)
        {
            await HandleErrorResponseAsync(response, endpoint, responseContent);
        }

        var downloadableFile = HttpContentFileDeserializer.DeserializeFromContent(response.Content);
        if (downloadableFile is null)
        {
            // An export must yield a file, so a reply that cannot be read as one is turned into an
            // exception instead of a null result.
            throw new RequiredPropertyIsNullException(nameof(downloadableFile));
        }

        return downloadableFile;
    }

    public async Task<Stream> GetExportStreamAsync<TQuery>(TQuery query, string endpoint) where TQuery : class
    {
        await EnsureTokenAsync();

        var queryString = QueryParameterSerializer.SerializeFromEntityWithAttribute(query);
        var requestUrl = endpoint + "?" + queryString;

        var request = new HttpRequestMessage(HttpMethod.Get, requestUrl);
        // ResponseHeadersRead returns as soon as the headers arrive, so the body is streamed
        // rather than buffered. The returned stream belongs to the caller, and the response is not
        // disposed here.
        var response = await _client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);

        if (!response.IsSuccessStatusCode)
        {
            // In streaming mode the body has not been read yet, so the error text is read
            // explicitly before the error handler throws.
            var errorContent = await response.Content.ReadAsStringAsync();
            await HandleErrorResponseAsync(response, endpoint, errorContent);
        }

        return await response.Content.ReadAsStreamAsync();
    }

    private void LogUnauthorizedAccess(HttpResponseMessage response, string endpoint)
    {
        // Only 401 and 403 are audited; other failure statuses are logged by
        // HandleErrorResponseAsync alone.
        if (response.StatusCode is HttpStatusCode.Unauthorized or HttpStatusCode.Forbidden)
        {
            // Log unauthorized access with user context
            string? userId = null;
            if (_httpContextAccessor.HttpContext?.User is { } principal)
            {
                var uniqueIdClaim = principal.FindFirst("UserUniqueIdentifier");
                if (uniqueIdClaim is not null)
                    userId = uniqueIdClaim.Value;
            }
            
            // userId stays null when there is no request context or no UserUniqueIdentifier claim,
            // and the audit entry is still written.
            _securityAuditService.LogUnauthorizedApiAccess(endpoint, userId);
        }
    }

    private static string? GetClaimValue(IEnumerable<Claim> claims, string claimType)
    {
        // Returns the first claim of the given type, or null when none matches; later duplicates
        // are ignored.
        return claims.FirstOrDefault(c => c.Type == claimType)?.Value;
    }
}
