/*
 * Forwards export downloads and single export part downloads to an external files API through a
 * named HTTP client, authenticating with an API key read from secret configuration. Both public
 * methods build a relative endpoint from the export id, plus the part id for parts, and a
 * virtualTenantId query value. They then share one send path that adds the key and an optional
 * Range header. The response is returned as soon as its headers arrive, so the body is streamed
 * and the caller must dispose the response.
 */
using System.Net.Http;

using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Security;

namespace Brateria.DossierManager.Portal.Core.Exports.Services;

[ScopedLifetime]
internal sealed class TrackedExportDownloadService : ITrackedExportDownloadService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private readonly SecretConfigurationManager _secretConfigurationManager;

    public TrackedExportDownloadService(
        IHttpClientFactory httpClientFactory,
        SecretConfigurationManager secretConfigurationManager)
    {
        _httpClientFactory = httpClientFactory;
        _secretConfigurationManager = secretConfigurationManager;
    }

    /// <inheritdoc />
    public Task<HttpResponseMessage> DownloadAsync(Guid exportId, Guid virtualTenantId, string? rangeHeader, CancellationToken cancellationToken)
    {
        // The path is relative, so it is resolved against the base address of the named client
        // used in SendAsync.
        var endpoint = $"api/files/v1/file/export/{exportId}/download/external?virtualTenantId={virtualTenantId}";
        return SendAsync(endpoint, rangeHeader, cancellationToken);
    }

    /// <inheritdoc />
    public Task<HttpResponseMessage> DownloadPartAsync(
        Guid exportId,
        string partId,
        Guid virtualTenantId,
        string? rangeHeader,
        CancellationToken cancellationToken)
    {
        var endpoint = $"api/files/v1/file/export/{exportId}/download/part/{partId}/external?virtualTenantId={virtualTenantId}";
        return SendAsync(endpoint, rangeHeader, cancellationToken);
    }

    private async Task<HttpResponseMessage> SendAsync(string endpoint, string? rangeHeader, CancellationToken cancellationToken)
    {
        // A missing, empty or whitespace key throws before any HTTP request is made.
        var apiKey = _secretConfigurationManager.GetSecret("ApiKey", null);
        if (string.IsNullOrWhiteSpace(apiKey))
        {
            throw new RequiredPropertyIsNullException("ApiKey");
        }

        var httpClient = _httpClientFactory.CreateClient("DossierManagerExternalApi");
        using var request = new HttpRequestMessage(HttpMethod.Get, endpoint);
        // TryAddWithoutValidation skips header format checks, and its return value is ignored, so
        // a rejected header is silently left off.
        request.Headers.TryAddWithoutValidation("X-API-key", apiKey);

        // A Range value such as "bytes=0-1023" is passed through unchanged to allow partial or
        // resumed downloads.
        if (!string.IsNullOrWhiteSpace(rangeHeader))
        {
            request.Headers.TryAddWithoutValidation("Range", rangeHeader);
        }

        // ResponseHeadersRead avoids buffering the whole file in memory.
        return await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
    }
}
