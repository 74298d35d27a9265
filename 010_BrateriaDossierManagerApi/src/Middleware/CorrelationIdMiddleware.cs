using Microsoft.AspNetCore.Http;
using Brateria.Core.Providers;
using Brateria.DossierManager.Api.Extensions;

namespace Brateria.DossierManager.Api.Middleware;

/// <summary>
/// Takes the correlation id from the request's X-Correlation-ID header, or makes a new one, keeps it
/// for the request, returns it in the response header and adds it to every log event of the request.
/// </summary>
public class CorrelationIdMiddleware(RequestDelegate next)
{
    public const string HeaderName = "X-Correlation-ID";

    public async Task InvokeAsync(HttpContext context, ICorrelationIdProvider correlationIdProvider)
    {
        var incoming = context.Request.Headers[HeaderName].FirstOrDefault();
        if (!string.IsNullOrWhiteSpace(incoming))
        {
            correlationIdProvider.SetCorrelationId(incoming);
        }

        var correlationId = correlationIdProvider.GetOrCreateCorrelationId();
        context.Response.OnStarting(() =>
        {
            context.Response.Headers[HeaderName] = correlationId;
            return Task.CompletedTask;
        });

        using (SerilogCorrelationExtensions.PushCorrelationId(correlationId))
        {
            await next(context);
        }
    }
}
