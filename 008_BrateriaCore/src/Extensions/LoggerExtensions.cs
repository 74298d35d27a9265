/*
 * Writes security, authentication, authorization and data-access events through ILogger, adding
 * the correlation id from an ICorrelationIdProvider as a structured CorrelationId field. Every
 * method checks IsEnabled first, so the provider is asked for an id only when the entry will be
 * written. Successful and allowed events log at Debug, failures and denials at Warning, and data
 * access always at Debug.
 */
using Microsoft.Extensions.Logging;
using Brateria.Core.Providers;

namespace Brateria.Core.Extensions;

public static class LoggerExtensions
{
    public static void LogSecurityAudit(this ILogger logger, LogLevel logLevel, string message, ICorrelationIdProvider correlationIdProvider, params object[] args)
    {
        if (!logger.IsEnabled(logLevel))
        {
            return;
        }

        var correlationId = correlationIdProvider.GetOrCreateCorrelationId();
        // Structured templates bind arguments by position, so the id goes last to match the
        // {CorrelationId} placeholder appended last. Example: message "User {UserId} locked" with
        // args ["u1"] becomes "User {UserId} locked CorrelationId: {CorrelationId}" with ["u1",
        // id].
        var argsWithCorrelationId = new List<object>(args) { correlationId };
        var messageWithCorrelationId = $"{message} CorrelationId: {{CorrelationId}}";

        logger.Log(logLevel, messageWithCorrelationId, argsWithCorrelationId.ToArray());
    }

    public static void LogAuthentication(this ILogger logger,
        string userId,
        string action,
        bool success,
        ICorrelationIdProvider correlationIdProvider,
        string? additionalInfo = null)
    {
        // A failed attempt is raised to Warning so it is still written where Debug is filtered
        // out.
        var logLevel = success ? LogLevel.Debug : LogLevel.Warning;

        if (!logger.IsEnabled(logLevel))
        {
            return;
        }

        var correlationId = correlationIdProvider.GetOrCreateCorrelationId();

        // Two templates are used so the AdditionalInfo field is left out of the entry entirely
        // when no info is given, rather than logged as empty or null.
        if (!string.IsNullOrEmpty(additionalInfo))
        {
            logger.Log(logLevel, "Authentication event: User {UserId}, Action: {Action}, Success: {Success}, CorrelationId: {CorrelationId}, Additional Info: {AdditionalInfo}",
                userId, action, success, correlationId, additionalInfo);
        }
        else
        {
            logger.Log(logLevel, "Authentication event: User {UserId}, Action: {Action}, Success: {Success}, CorrelationId: {CorrelationId}",
                userId, action, success, correlationId);
        }
    }

    public static void LogAuthorization(this ILogger logger,
        string userId,
        string resource,
        string action,
        bool allowed,
        ICorrelationIdProvider correlationIdProvider,
        string? reason = null)
    {
        var logLevel = allowed ? LogLevel.Debug : LogLevel.Warning;

        if (!logger.IsEnabled(logLevel))
        {
            return;
        }

        var correlationId = correlationIdProvider.GetOrCreateCorrelationId();

        // Same split as for authentication: the Reason field is present only when a reason is
        // given.
        if (!string.IsNullOrEmpty(reason))
        {
            logger.Log(logLevel, "Authorization event: User {UserId}, Resource: {Resource}, Action: {Action}, Allowed: {Allowed}, CorrelationId: {CorrelationId}, Reason: {Reason}",
                userId, resource, action, allowed, correlationId, reason);
        }
        else
        {
            logger.Log(logLevel, "Authorization event: User {UserId}, Resource: {Resource}, Action: {Action}, Allowed: {Allowed}, CorrelationId: {CorrelationId}",
                userId, resource, action, allowed, correlationId);
        }
    }

    public static void LogDataAccess(this ILogger logger,
        string userId,
        string resourceType,
        string resourceId,
        string operation,
        ICorrelationIdProvider correlationIdProvider)
    {
        if (!logger.IsEnabled(LogLevel.Debug))
        {
            return;
        }

        var correlationId = correlationIdProvider.GetOrCreateCorrelationId();

        logger.LogDebug("Data access event: User {UserId}, ResourceType: {ResourceType}, ResourceId: {ResourceId}, Operation: {Operation}, CorrelationId: {CorrelationId}",
            userId, resourceType, resourceId, operation, correlationId);
    }
}
