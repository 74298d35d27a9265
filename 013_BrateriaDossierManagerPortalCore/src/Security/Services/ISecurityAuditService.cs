namespace Brateria.DossierManager.Portal.Core.Security.Services;

/// <summary>
/// Service for security audit logging and monitoring
/// </summary>
public interface ISecurityAuditService
{
    /// <summary>
    /// Logs an authentication failure
    /// </summary>
    /// <param name="reason">The reason for authentication failure</param>
    /// <param name="ipAddress">The client IP address</param>
    /// <param name="userAgent">The client user agent</param>
    void LogAuthenticationFailure(string reason, string? ipAddress = null, string? userAgent = null);

    /// <summary>
    /// Logs a successful authentication
    /// </summary>
    /// <param name="userId">The authenticated user ID</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogAuthenticationSuccess(string userId, string? ipAddress = null);

    /// <summary>
    /// Logs an authorization failure
    /// </summary>
    /// <param name="userId">The user ID that was denied</param>
    /// <param name="resource">The resource that was being accessed</param>
    /// <param name="action">The action that was denied</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogAuthorizationFailure(string userId, string resource, string action, string? ipAddress = null);

    /// <summary>
    /// Logs suspicious activity
    /// </summary>
    /// <param name="activity">Description of the suspicious activity</param>
    /// <param name="userId">The user ID involved (if known)</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogSuspiciousActivity(string activity, string? userId = null, string? ipAddress = null);

    /// <summary>
    /// Logs a failed token acquisition attempt
    /// </summary>
    /// <param name="reason">The reason for failure</param>
    /// <param name="userId">The user ID (if known)</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogTokenAcquisitionFailure(string reason, string? userId = null, string? ipAddress = null);

    /// <summary>
    /// Logs potential security policy violations
    /// </summary>
    /// <param name="violation">Description of the violation</param>
    /// <param name="userId">The user ID involved</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogSecurityViolation(string violation, string? userId = null, string? ipAddress = null);

    /// <summary>
    /// Logs rate limiting events
    /// </summary>
    /// <param name="clientId">The client identifier</param>
    /// <param name="endpoint">The endpoint that was rate limited</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogRateLimitExceeded(string clientId, string endpoint, string? ipAddress = null);

    /// <summary>
    /// Logs unauthorized access attempts to API endpoints
    /// </summary>
    /// <param name="endpoint">The endpoint that was accessed</param>
    /// <param name="userId">The user ID (if authenticated)</param>
    /// <param name="ipAddress">The client IP address</param>
    void LogUnauthorizedApiAccess(string endpoint, string? userId = null, string? ipAddress = null);
}
