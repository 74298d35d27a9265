/*
 * Middleware that counts exceptions from the rest of the pipeline per client IP in an in-memory
 * cache. Below the limit, each exception is logged and answered with a 500. Once a client's count
 * reaches MaxErrorsPerWindow, further exceptions are audited and answered with 429, and the count
 * stops growing. HttpContextNotAvailableException is handled separately: it gets a 401 carrying
 * its own message and does not add to the count.
 */
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Options;
using Brateria.DossierManager.Portal.Core.Exceptions;
using Brateria.DossierManager.Portal.Core.Security.Services;

namespace Brateria.DossierManager.Portal.Middleware;

public class ErrorRateLimitingMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ErrorRateLimitingMiddleware> _logger;
    private readonly ISecurityAuditService _securityAuditService;
    private readonly IMemoryCache _cache;
    private readonly ErrorRateLimitOptions _options;

    public ErrorRateLimitingMiddleware(
        RequestDelegate next,
        ILogger<ErrorRateLimitingMiddleware> logger,
        ISecurityAuditService securityAuditService,
        IMemoryCache cache,
        IOptions<ErrorRateLimitOptions> options)
    {
        _next = next;
        _logger = logger;
        _securityAuditService = securityAuditService;
        _cache = cache;
        _options = options.Value;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        var clientIp = GetClientIpAddress(context);
        // Every client with no remote address maps to the same "unknown" key, so such clients
        // share one counter.
        var cacheKey = $"error_rate_limit_{clientIp}";

        try
        {
            await _next(context);
        }
        catch (HttpContextNotAvailableException ex)
        {
            _logger.LogWarning(ex, "HttpContext not available for IP: {IpAddress}", clientIp);

            // Status and body can only be replaced while nothing has been sent. Otherwise the
            // exception is logged and the partial response is left as it is.
            if (!context.Response.HasStarted)
            {
                context.Response.Clear();
                context.Response.StatusCode = 401;
                await context.Response.WriteAsync(ex.Message);
            }
        }
        catch (Exception ex)
        {
            // Check if IP has exceeded error limit
            if (IsRateLimitExceeded(cacheKey))
            {
                // With the defaults, the first 10 exceptions get a 500 and bring the count to 10.
                // The eleventh sees 10 >= 10 and receives 429.
                _securityAuditService.LogRateLimitExceeded(clientIp, "error_endpoint", clientIp);
                _logger.LogWarning("Error rate limit exceeded for IP: {IpAddress}", clientIp);

                context.Response.StatusCode = 429; // Too Many Requests
                await context.Response.WriteAsync("Too many errors. Please try again later.");
                return;
            }

            // Increment error count for this IP
            IncrementErrorCount(cacheKey);

            _logger.LogError(ex, "Exception occurred: {Message}", ex.Message);

            // Clear response before writing error response
            if (!context.Response.HasStarted)
            {
                context.Response.Clear();
                context.Response.StatusCode = 500;
                await context.Response.WriteAsync("Internal Server Error. Please Try Again Later or contact support.");
            }
        }
    }

    private bool IsRateLimitExceeded(string cacheKey)
    {
        if (_cache.TryGetValue(cacheKey, out int errorCount))
        {
            return errorCount >= _options.MaxErrorsPerWindow;
        }
        return false;
    }

    /// <summary>
    /// Each Set replaces the entry with a fresh absolute expiration. The window therefore restarts
    /// from the latest counted error, not from the first one. For example, with a 15-minute window,
    /// an error every 5 minutes keeps the entry alive indefinitely.
    /// </summary>
    private void IncrementErrorCount(string cacheKey)
    {
        var cacheEntryOptions = new MemoryCacheEntryOptions
        {
            AbsoluteExpirationRelativeToNow = TimeSpan.FromMinutes(_options.WindowSizeInMinutes)
        };

        if (_cache.TryGetValue(cacheKey, out int currentCount))
        {
            _cache.Set(cacheKey, currentCount + 1, cacheEntryOptions);
        }
        else
        {
            _cache.Set(cacheKey, 1, cacheEntryOptions);
        }
    }

    private static string GetClientIpAddress(HttpContext context)
    {
        // Forwarded client addresses from known proxies are applied to
        // RemoteIpAddress by the forwarded-headers middleware.
        var ipAddress = context.Connection.RemoteIpAddress?.ToString();

        // A missing remote address falls back to the shared "unknown" key.
        return ipAddress ?? "unknown";
    }
}

/// <summary>
/// Bound through IOptions. The defaults allow 10 counted errors per 15-minute window.
/// </summary>
public class ErrorRateLimitOptions
{
    public int MaxErrorsPerWindow { get; set; } = 10;
    public int WindowSizeInMinutes { get; set; } = 15;
}
