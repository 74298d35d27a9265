using Serilog.Core;
using Serilog.Events;

namespace Brateria.DossierManager.Api.Extensions;

/// <summary>
/// Serilog enricher registered for correlation ID support; it adds no properties itself.
/// </summary>
public class CorrelationIdEnricher : ILogEventEnricher
{
    /// <summary>
    /// Adds no properties and leaves every event unchanged.
    /// </summary>
    public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
    {
    }
}
