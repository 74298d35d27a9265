/*
 * Adds tracing, identity and request properties to each Serilog event. Enrich takes the
 * correlation ID from the injected provider, then reads the current HttpContext once and hands it
 * to both helpers, so they see the same request. Every property goes in through
 * AddPropertyIfAbsent, so a value already on the event is kept. Request fields need both the
 * per-event filter and a live HttpContext.
 */
using Microsoft.AspNetCore.Http;
using Brateria.Core.Providers;
using Serilog.Core;
using Serilog.Events;

namespace Brateria.DossierManager.Api.Extensions;

/// <summary>
/// Serilog log enricher that adds correlation ID, user context, and request information to log events.
/// </summary>
/// <remarks>
/// This class automatically enriches log entries with:
/// - Correlation ID for request tracing
/// - User identity information (UserId, VirtualTenantId) when authenticated
/// - HTTP request details (path, method, IP address, user agent) for important log levels
///
/// Request information is only added for Warning level and above, or for logs containing
/// "Authentication", "Authorization", or "Data access" in their message template.
/// </remarks>
public class LogEnricher(IHttpContextAccessor httpContextAccessor, ICorrelationIdProvider correlationIdProvider) : ILogEventEnricher
{
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        // Runs before and apart from the HttpContext check, so events logged outside a request
        // still get a correlation ID whenever the provider returns one.
        AddCorrelationId(logEvent, propertyFactory);

        var httpContext = httpContextAccessor.HttpContext;
        AddUserInformation(logEvent, propertyFactory, httpContext);

        var shouldAddRequestDetails = ShouldAddRequestDetails(logEvent);
        // Both conditions must hold: a Warning logged with no current request has no HttpContext
        // and gets no request fields.
        if (shouldAddRequestDetails && httpContext != null)
        {
            AddRequestInformation(logEvent, propertyFactory, httpContext);
        }
    }

    private void AddCorrelationId(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
        var correlationId = correlationIdProvider.GetCorrelationId();
        if (!string.IsNullOrEmpty(correlationId))
        {
            var correlationProperty = propertyFactory.CreateProperty("CorrelationId", correlationId);
            logEvent.AddPropertyIfAbsent(correlationProperty);
        }
    }

    private static void AddUserInformation(LogEvent logEvent, ILogEventPropertyFactory propertyFactory, HttpContext? httpContext)
    {
        // The != true comparison treats a missing context, user or identity the same as an
        // unauthenticated user.
        if (httpContext?.User?.Identity?.IsAuthenticated != true)
        {
            return;
        }

        var userId = httpContext.User.FindFirst("UserUniqueIdentifier")?.Value;
        var virtualTenantIdentifier = httpContext.User.FindFirst("VirtualTenantId")?.Value;
        var username = httpContext.User.FindFirst("UserName")?.Value;

        // Without the UserUniqueIdentifier claim none of the three properties is added, even when
        // tenant or name claims exist.
        if (string.IsNullOrEmpty(userId))
        {
            return;
        }

        var userIdProperty = propertyFactory.CreateProperty("UserId", userId);
        // Tenant and user name are not checked, so a missing claim still yields a property whose
        // value is null.
        var tenantIdProperty = propertyFactory.CreateProperty("VirtualTenantId", virtualTenantIdentifier);
        var usernameProperty = propertyFactory.CreateProperty("UserName", username);

        logEvent.AddPropertyIfAbsent(userIdProperty);
        logEvent.AddPropertyIfAbsent(tenantIdProperty);
        logEvent.AddPropertyIfAbsent(usernameProperty);
    }

    private static void AddRequestInformation(LogEvent logEvent, ILogEventPropertyFactory propertyFactory, HttpContext httpContext)
    {
        var requestPath = httpContext.Request.Path.Value;
        var requestMethod = httpContext.Request.Method;
        var remoteIpAddress = httpContext.Connection.RemoteIpAddress?.ToString();
        // Only the first User-Agent value is used; an absent header gives null and is skipped
        // below.
        var userAgent = httpContext.Request.Headers.UserAgent.FirstOrDefault();

        if (!string.IsNullOrEmpty(requestPath))
        {
            var pathProperty = propertyFactory.CreateProperty("RequestPath", requestPath);
            logEvent.AddPropertyIfAbsent(pathProperty);
        }

        if (!string.IsNullOrEmpty(requestMethod))
        {
            var methodProperty = propertyFactory.CreateProperty("RequestMethod", requestMethod);
            logEvent.AddPropertyIfAbsent(methodProperty);
        }

        if (!string.IsNullOrEmpty(remoteIpAddress))
        {
            var ipProperty = propertyFactory.CreateProperty("RemoteIpAddress", remoteIpAddress);
            logEvent.AddPropertyIfAbsent(ipProperty);
        }

        if (!string.IsNullOrEmpty(userAgent))
        {
            var userAgentProperty = propertyFactory.CreateProperty("UserAgent", userAgent);
            logEvent.AddPropertyIfAbsent(userAgentProperty);
        }
    }

    private static bool ShouldAddRequestDetails(LogEvent logEvent)
    {
        // Contains is ordinal and case-sensitive here: an Information template "authentication
        // failed" does not match, while "Authentication failed" does.
        return logEvent.Level >= LogEventLevel.Warning ||
               logEvent.MessageTemplate.Text.Contains("Authentication") ||
               logEvent.MessageTemplate.Text.Contains("Authorization") ||
               logEvent.MessageTemplate.Text.Contains("Data access");
    }
}
