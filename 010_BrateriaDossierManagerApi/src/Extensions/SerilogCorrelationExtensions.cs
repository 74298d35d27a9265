using Serilog;
using Serilog.Configuration;
using Serilog.Context;

namespace Brateria.DossierManager.Api.Extensions;

/// <summary>
/// Extension methods for integrating correlation ID support into Serilog configuration.
/// </summary>
public static class SerilogCorrelationExtensions
{
    /// <summary>
    /// Registers the <see cref="CorrelationIdEnricher"/> with the Serilog enrichment configuration.
    /// </summary>
    /// <param name="enrichmentConfiguration">The Serilog enrichment configuration.</param>
    /// <returns>The logger configuration with the enricher registered.</returns>
    public static LoggerConfiguration EnrichWithCorrelationId(
        this LoggerEnrichmentConfiguration enrichmentConfiguration)
    {
        // The registered enricher adds nothing; values pushed with PushCorrelationId reach events
        // only through Enrich.FromLogContext.
        return enrichmentConfiguration.With<CorrelationIdEnricher>();
    }

    /// <summary>
    /// Pushes a correlation ID into the Serilog log context for the current execution scope.
    /// </summary>
    /// <param name="correlationId">The correlation ID to add to log entries.</param>
    /// <returns>A disposable object that removes the correlation ID when disposed.</returns>
    public static IDisposable PushCorrelationId(string correlationId)
    {
        // The property applies until the returned handle is disposed; a handle that is never
        // disposed keeps tagging later events in the same async flow.
        return LogContext.PushProperty("CorrelationId", correlationId);
    }
}
