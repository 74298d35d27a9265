namespace Brateria.DossierManager.Portal.Monitoring;

/// <summary>
/// Tracks the number of open Blazor Server circuits
/// </summary>
public sealed class CircuitTracker
{
    /// <summary>
    /// Counts circuits between CircuitOpened and CircuitClosed. Interlocked keeps it exact when
    /// calls arrive on different threads.
    /// </summary>
    private long _openCircuits = 0;

    private long _connectedCircuits = 0;

    /// <summary>
    /// Gets the current number of open Blazor Interactive Server Circuits
    /// </summary>
    public long OpenCircuitCount => Interlocked.Read(ref _openCircuits);
    /// <summary>
    /// Moves only with ConnectionUp and ConnectionDown, so it can differ from OpenCircuitCount.
    /// </summary>
    public long ConnectedCircuitCount => Interlocked.Read(ref _connectedCircuits);

    /// <summary>
    /// Called to increment the number of circuits
    /// </summary>
    internal void CircuitOpened()
    {
        Interlocked.Increment(ref _openCircuits);
    }

    /// <summary>
    /// Called to decrement the number of circuits
    /// </summary>
    internal void CircuitClosed()
    {
        Interlocked.Decrement(ref _openCircuits);
    }

    /// <summary>
    /// Called when a SignalR connection is established or reestablished
    /// </summary>
    internal void ConnectionUp()
    {
        Interlocked.Increment(ref _connectedCircuits);
    }

    /// <summary>
    /// Called when a SignalR connection goes down
    /// </summary>
    internal void ConnectionDown()
    {
        Interlocked.Decrement(ref _connectedCircuits);
    }
}
