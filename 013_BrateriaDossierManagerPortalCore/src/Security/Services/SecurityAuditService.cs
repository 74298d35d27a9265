/*
 * Writes security events to the logger with a SECURITY_EVENT prefix. When the caller leaves the IP
 * address or user id null, it fills them in from the current HTTP context; values passed
 * explicitly always win because each method uses ??=. Two methods suppress repeats through the
 * shared memory cache: authentication success is logged once per user and IP every 30 minutes, and
 * unauthorized API access once per endpoint, user and IP every 5 minutes. As a singleton, the
 * service holds no per-request state and reads the context from the accessor on every call.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Caching.Memory;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Microsoft.AspNetCore.Http;
using Brateria.DossierManager.Portal.Core.Common;

namespace Brateria.DossierManager.Portal.Core.Security.Services;

/// <summary>
/// Implementation of security audit logging service
/// </summary>
[SingletonLifetime]
public class SecurityAuditService : ISecurityAuditService
{
    private readonly ILogger<SecurityAuditService> _logger;
    private readonly IHttpContextAccessor _httpContextAccessor;
    /// <summary>
    /// Dedup keys written here are shared by all requests and users, and each entry expires after
    /// the time set where it is written.
    /// </summary>
    private readonly IMemoryCache _cache;

    /// <summary>
    /// Initializes a new instance of the <see cref="SecurityAuditService"/> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    /// <param name="httpContextAccessor">The HTTP context accessor.</param>
    /// <param name="cache">The memory cache.</param>
    public SecurityAuditService(ILogger<SecurityAuditService> logger, IHttpContextAccessor httpContextAccessor, IMemoryCache cache)
    {
        _logger = logger;
        _httpContextAccessor = httpContextAccessor;
        _cache = cache;
    }

    /// <inheritdoc/>
    public void LogAuthenticationFailure(string reason, string? ipAddress = null, string? userAgent = null)
    {
        // HttpContext is null outside an HTTP request, and it is still passed to the extension
        // helpers below.
        HttpContext? context = _httpContextAccessor.HttpContext;
        ipAddress ??= context.GetClientIpAddress();
        
        // With no context the user agent is an empty string; with a context but no header, the
        // header value's ToString also gives an empty string.
        string? currentUserAgent = context != null ? context.Request.Headers.UserAgent.ToString() ?? string.Empty : string.Empty;
        userAgent ??= currentUserAgent;
        
        _logger.LogWarning("SECURITY_EVENT: Authentication failure. Reason: {Reason}, IP: {IpAddress}, UserAgent: {UserAgent}",
            reason, ipAddress, userAgent);
    }

    /// <inheritdoc/>
    public void LogAuthenticationSuccess(string userId, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        ipAddress ??= context.GetClientIpAddress();

        // For userId "u7" and an IP of "ip1" the key is auth_success_u7_ip1; a null IP leaves that
        // segment empty, giving auth_success_u7_.
        string cacheKey = $"auth_success_{userId}_{ipAddress}";
        if (!_cache.TryGetValue(cacheKey, out _))
        {
            if (_logger.IsEnabled(LogLevel.Information))
            {
                _logger.LogInformation("SECURITY_EVENT: Authentication success. UserId: {UserId}, IP: {IpAddress}",
                    userId, ipAddress);
            }
            // The key is recorded even when Information logging is off, so turning logging on
            // later does not log users still inside their 30 minute window.
            _cache.Set(cacheKey, true, TimeSpan.FromMinutes(30));
        }
    }

    /// <inheritdoc/>
    public void LogAuthorizationFailure(string userId, string resource, string action, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        ipAddress ??= context.GetClientIpAddress();

        _logger.LogWarning("SECURITY_EVENT: Authorization failure. UserId: {UserId}, Resource: {Resource}, Action: {Action}, IP: {IpAddress}",
            userId, resource, action, ipAddress);
    }

    /// <inheritdoc/>
    public void LogSuspiciousActivity(string activity, string? userId = null, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        userId ??= context.GetCurrentUserId();
        ipAddress ??= context.GetClientIpAddress();

        _logger.LogWarning("SECURITY_EVENT: Suspicious activity detected. Activity: {Activity}, UserId: {UserId}, IP: {IpAddress}",
            activity, userId, ipAddress);
    }

    /// <inheritdoc/>
    public void LogTokenAcquisitionFailure(string reason, string? userId = null, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        userId ??= context.GetCurrentUserId();
        ipAddress ??= context.GetClientIpAddress();

        _logger.LogWarning("SECURITY_EVENT: Token acquisition failure. Reason: {Reason}, UserId: {UserId}, IP: {IpAddress}",
            reason, userId, ipAddress);
    }

    /// <inheritdoc/>
    public void LogSecurityViolation(string violation, string? userId = null, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        userId ??= context.GetCurrentUserId();
        ipAddress ??= context.GetClientIpAddress();

        // This is the only method that logs at Error level; the others use Warning or Information.
        _logger.LogError("SECURITY_EVENT: Security violation detected. Violation: {Violation}, UserId: {UserId}, IP: {IpAddress}",
            violation, userId, ipAddress);
    }

    /// <inheritdoc/>
    public void LogRateLimitExceeded(string clientId, string endpoint, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        ipAddress ??= context.GetClientIpAddress();

        _logger.LogWarning("SECURITY_EVENT: Rate limit exceeded. ClientId: {ClientId}, Endpoint: {Endpoint}, IP: {IpAddress}",
            clientId, endpoint, ipAddress);
    }

    /// <inheritdoc/>
    public void LogUnauthorizedApiAccess(string endpoint, string? userId = null, string? ipAddress = null)
    {
        HttpContext? context = _httpContextAccessor.HttpContext;
        userId ??= context.GetCurrentUserId();
        ipAddress ??= context.GetClientIpAddress();

        // Repeats of the same endpoint, user and IP within five minutes are dropped silently,
        // while a different endpoint for the same user is logged again.
        string cacheKey = $"unauthorized_{endpoint}_{userId}_{ipAddress}";
        if (!_cache.TryGetValue(cacheKey, out _))
        {
            _logger.LogWarning("SECURITY_EVENT: Unauthorized API access attempt. Endpoint: {Endpoint}, UserId: {UserId}, IP: {IpAddress}",
                endpoint, userId, ipAddress);
            _cache.Set(cacheKey, true, TimeSpan.FromMinutes(5));
        }
    }
}
