/*
 * Middleware that catches any exception from the rest of the pipeline and sorts it into one of
 * five cases: authentication, authorization, security violation, argument errors whose message
 * looks like injection text, and everything else. The first four cases are reported to the
 * security audit service, and all five are logged. If the response has not started yet, it is
 * replaced with a fixed status code and a generic message, so the exception text is never returned
 * to the client.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Http;
using Brateria.DossierManager.Portal.Core.Common;
using Brateria.DossierManager.Portal.Core.Security.Services;
using System.Security.Authentication;
using System.Security.Claims;

namespace Brateria.DossierManager.Portal.Middleware;

public class ExceptionHandlingMiddleware
{
    private readonly RequestDelegate _next;
    private readonly ILogger<ExceptionHandlingMiddleware> _logger;
    private readonly ISecurityAuditService _securityAuditService;

    public ExceptionHandlingMiddleware(
        RequestDelegate next,
        ILogger<ExceptionHandlingMiddleware> logger,
        ISecurityAuditService securityAuditService)
    {
        _next = next;
        _logger = logger;
        _securityAuditService = securityAuditService;
    }

    public async Task InvokeAsync(HttpContext context)
    {
        try
        {
            await _next(context);
        }
        catch (Exception ex)
        {
            await HandleExceptionAsync(context, ex);
        }
    }

    private async Task HandleExceptionAsync(HttpContext context, Exception exception)
    {
        var clientIp = HttpContextHelpers.GetClientIpAddress(context, "unknown");
        var userAgent = context.Request.Headers["User-Agent"].ToString();
        var path = context.Request.Path;

        // Log security-related exceptions with audit service
        switch (exception)
        {
            case AuthenticationException authEx:
                _securityAuditService.LogAuthenticationFailure(authEx.Message, clientIp, userAgent);
                _logger.LogWarning("Authentication exception on {Path}: {Message}", path, authEx.Message);
                break;
            case UnauthorizedAccessException unauthorizedEx:
                // Anonymous users are recorded as "anonymous" here, while the two audit calls
                // below pass the name through even when it is null.
                _securityAuditService.LogAuthorizationFailure(
                    context.User?.Identity?.Name ?? "anonymous",
                    path,
                    context.Request.Method,
                    clientIp);
                _logger.LogWarning("Unauthorized access attempt on {Path}: {Message}", path, unauthorizedEx.Message);
                break;
            case System.Security.SecurityException securityException:
                _securityAuditService.LogSecurityViolation(
                    securityException.Message,
                    context.User?.Identity?.Name,
                    clientIp);
                _logger.LogError("Security violation on {Path}: {Message}", path, securityException.Message);
                break;
            // Argument exceptions whose message matches none of the patterns fall through to the
            // default case and end with a 500.
            case ArgumentException argEx when IsPotentalInjectionAttempt(argEx.Message):
                _securityAuditService.LogSuspiciousActivity(
                    $"Potential injection attempt: {argEx.Message}",
                    context.User?.Identity?.Name,
                    clientIp);
                _logger.LogWarning("Potential injection attempt on {Path}: {Message}", path, argEx.Message);
                break;
            default:
                _logger.LogError(exception, "Unhandled exception on {Path}: {Message}", path, exception.Message);
                break;
        }

        // Clear response
        if (!context.Response.HasStarted)
        {
            context.Response.Clear();

            // Set appropriate status code based on exception type
            context.Response.StatusCode = exception switch
            {
                AuthenticationException => 401,
                UnauthorizedAccessException => 403,
                System.Security.SecurityException => 403,
                ArgumentException argEx when IsPotentalInjectionAttempt(argEx.Message) => 400,
                _ => 500
            };

            var errorMessage = exception switch
            {
                AuthenticationException => "Authentication required.",
                UnauthorizedAccessException => "Access denied.",
                System.Security.SecurityException => "Security violation detected.",
                ArgumentException argEx when IsPotentalInjectionAttempt(argEx.Message) => "Invalid request format.",
                _ => "Internal Server Error. Please Try Again Later or contact support."
            };

            await context.Response.WriteAsync(errorMessage);
        }
    }

    /// <summary>
    /// Case-insensitive substring test, so any message containing one pattern anywhere returns
    /// true, and an empty message returns false. Because the match is on substrings, a message
    /// mentioning "importFile" matches "import" and "dropdown" matches "drop".
    /// </summary>
    private static bool IsPotentalInjectionAttempt(string message)
    {
        var injectionPatterns = new[]
        {
            "script", "javascript:", "vbscript:", "onload", "onerror", "onclick",
            "select", "insert", "update", "delete", "drop", "union",
            "<", ">", "eval(", "expression(", "url(", "import"
        };

        return injectionPatterns.Any(pattern =>
            message.Contains(pattern, StringComparison.OrdinalIgnoreCase));
    }
}
