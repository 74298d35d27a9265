/*
 * Stores the correlation id used by CorrelationIdMiddleware. During a request it is kept in
 * HttpContext.Items, so it ends with the request. With no HttpContext it is kept in a static
 * AsyncLocal that follows the current async flow.
 */
using Microsoft.AspNetCore.Http;
using Brateria.Core.Providers;

namespace Brateria.DossierManager.Api.Middleware;

/// <summary>
/// Keeps the correlation id of the current request in its HttpContext; outside a request (background
/// work) it is kept for the current async flow.
/// </summary>
public class CorrelationIdProvider(IHttpContextAccessor httpContextAccessor) : ICorrelationIdProvider
{
    private const string ItemKey = "CorrelationId";
    private static readonly AsyncLocal<string?> CurrentFlowCorrelationId = new();

    public string GetOrCreateCorrelationId()
    {
        var correlationId = GetCorrelationId();
        // An empty string stands for "not set", since both read paths return empty rather than
        // null; only then is a new GUID made and stored.
        if (string.IsNullOrEmpty(correlationId))
        {
            correlationId = Guid.NewGuid().ToString();
            SetCorrelationId(correlationId);
        }

        return correlationId;
    }

    public string GetCorrelationId()
    {
        var httpContext = httpContextAccessor.HttpContext;
        if (httpContext != null)
        {
            return httpContext.Items[ItemKey] as string ?? string.Empty;
        }

        return CurrentFlowCorrelationId.Value ?? string.Empty;
    }

    public void SetCorrelationId(string correlationId)
    {
        var httpContext = httpContextAccessor.HttpContext;
        if (httpContext != null)
        {
            httpContext.Items[ItemKey] = correlationId;
            return;
        }

        // A value set here reaches the code this flow goes on to call and await, but never flows
        // back to the caller.
        CurrentFlowCorrelationId.Value = correlationId;
    }
}
