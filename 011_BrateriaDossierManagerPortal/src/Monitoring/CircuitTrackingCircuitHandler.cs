/*
 * Forwards the four Blazor Server circuit lifecycle events to a shared CircuitTracker.
 * ResourceMetricsBackgroundService reads the open and connected circuit counts from that tracker.
 * Each override does its work synchronously and returns a completed task.
 */
using Microsoft.AspNetCore.Components.Server.Circuits;

namespace Brateria.DossierManager.Portal.Monitoring;

public sealed class CircuitTrackingCircuitHandler : CircuitHandler
{
    private readonly CircuitTracker _tracker;

    public CircuitTrackingCircuitHandler(CircuitTracker tracker)
    {
        _tracker = tracker;
    }

    public override Task OnCircuitOpenedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        _tracker.CircuitOpened();
        return Task.CompletedTask;
    }

    /// <summary>
    /// Connection up and down can repeat while one circuit stays open, for example during
    /// reconnects, so these calls are separate from the open and close calls.
    /// </summary>
    public override Task OnConnectionUpAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        _tracker.ConnectionUp();
        return Task.CompletedTask;
    }

    public override Task OnConnectionDownAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        _tracker.ConnectionDown();
        return Task.CompletedTask;
    }

    public override Task OnCircuitClosedAsync(Circuit circuit, CancellationToken cancellationToken)
    {
        _tracker.CircuitClosed();
        return Task.CompletedTask;
    }
}
