/*
 * Background service that logs one line of process resource metrics every ten seconds: CPU,
 * memory, GC activity, thread pool state and circuit counts. Cumulative counters are turned into
 * per-interval deltas by keeping the previous reading in fields. CaptureBaseline sets those fields
 * once before the timer starts, and the end of each successful EmitSample refreshes them. A failed
 * sample is logged and the loop continues. Cancellation ends the loop quietly.
 */
using System.Diagnostics;

namespace Brateria.DossierManager.Portal.Monitoring;

public sealed class ResourceMetricsBackgroundService : BackgroundService
{
    private static readonly TimeSpan SampleInterval = TimeSpan.FromSeconds(10);

    private readonly ILogger _logger;
    private readonly CircuitTracker _circuitTracker;

    /// <summary>
    /// Readings from the previous successful sample, or from the baseline. Every delta in
    /// EmitSample is measured against these fields.
    /// </summary>
    private long _lastTimestamp;
    private TimeSpan _lastProcessorTime;
    private TimeSpan _lastGcPause;
    private long _lastCompletedWorkItems;
    private int _lastGen0;
    private int _lastGen1;
    private int _lastGen2;

    public ResourceMetricsBackgroundService(ILoggerFactory loggerFactory, CircuitTracker circuitTracker)
    {
        _logger = loggerFactory.CreateLogger("ResourceMetrics");
        _circuitTracker = circuitTracker;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        // Taking the baseline first makes the first sample's deltas cover only the first interval,
        // not the whole process lifetime.
        CaptureBaseline();

        using var timer = new PeriodicTimer(SampleInterval);

        try
        {
            while (await timer.WaitForNextTickAsync(stoppingToken).ConfigureAwait(false))
            {
                try
                {
                    // If sampling throws before the fields are updated, the next sample's deltas
                    // span both intervals, and its elapsed time reflects that.
                    EmitSample();
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "ResourceMetrics sampling failed; continuing.");
                }
            }
        }
        catch (OperationCanceledException)
        {
            // graceful shutdown
        }
    }

    private void CaptureBaseline()
    {
        _lastTimestamp = Stopwatch.GetTimestamp();

        using var process = Process.GetCurrentProcess();
        _lastProcessorTime = process.TotalProcessorTime;
        _lastGcPause = GC.GetTotalPauseDuration();
        _lastCompletedWorkItems = ThreadPool.CompletedWorkItemCount;
        _lastGen0 = GC.CollectionCount(0);
        _lastGen1 = GC.CollectionCount(1);
        _lastGen2 = GC.CollectionCount(2);
    }

    private void EmitSample()
    {
        var now = Stopwatch.GetTimestamp();

        // Elapsed time is measured rather than assumed to be the interval, because a tick can
        // arrive late or cover a failed sample.
        var elapsedMs = Stopwatch.GetElapsedTime(_lastTimestamp, now).TotalMilliseconds;

        using var process = Process.GetCurrentProcess();

        var currentProcessorTime = process.TotalProcessorTime;
        var cpuMs = (currentProcessorTime - _lastProcessorTime).TotalMilliseconds;
        var processors = Environment.ProcessorCount;

        // CPU% normalized to a 0-100 range across all cores.
        var cpuPercent = elapsedMs > 0 && processors > 0
            ? (cpuMs / (elapsedMs * processors)) * 100.0
            : 0.0;

        // Whatever the measured inputs, the logged value stays within 0–100.
        cpuPercent = Math.Clamp(cpuPercent, 0.0, 100.0);

        // Byte counts are divided by 1024 twice to give megabytes.
        var workingSetMb = process.WorkingSet64 / 1024.0 / 1024.0;
        var privateMb = process.PrivateMemorySize64 / 1024.0 / 1024.0;

        var gcInfo = GC.GetGCMemoryInfo();

        var gcPauseTotal = GC.GetTotalPauseDuration();
        // Total pause duration only grows, so the difference is the pause time spent within this
        // interval.
        var gcPauseDelta = gcPauseTotal - _lastGcPause;
        var gcPauseMs = gcPauseDelta.TotalMilliseconds;

        var gen0 = GC.CollectionCount(0);
        var gen1 = GC.CollectionCount(1);
        var gen2 = GC.CollectionCount(2);

        var gen0Delta = gen0 - _lastGen0;
        var gen1Delta = gen1 - _lastGen1;
        var gen2Delta = gen2 - _lastGen2;

        var pendingWorkItems = ThreadPool.PendingWorkItemCount;
        var threadPoolThreads = ThreadPool.ThreadCount;
        var completedWorkItems = ThreadPool.CompletedWorkItemCount;
        var tpCompletedDelta = completedWorkItems - _lastCompletedWorkItems;

        // Busy worker threads = max worker threads - available worker threads.
        ThreadPool.GetMaxThreads(out var maxWorkerThreads, out _);
        ThreadPool.GetAvailableThreads(out var availWorkerThreads, out _);
        var busyWorkerThreads = maxWorkerThreads - availWorkerThreads;

        var openCircuits = _circuitTracker.OpenCircuitCount;
        var connectedCircuits = _circuitTracker.ConnectedCircuitCount;
        // Circuits that are still open but have no live connection. For example, 12 open and 9
        // connected gives 3.
        var disconnectedRetained = openCircuits - connectedCircuits;

        // Checking the level first skips building the argument list when Information logging is
        // off.
        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation(
                "ResourceMetrics CPU={CpuPercent:F1}% WorkingSetMB={WorkingSetMb:F1} PrivateMemMB={PrivateMemoryMb:F1} ManagedMB={ManagedMemoryMb:F1} GcHeapMB={GcHeapSizeMb:F1} GcPausePct={GcPauseTimePercentage:F2} GcPauseDeltaMs={GcPauseDeltaMs:F1} Gen0Delta={Gen0Delta} Gen1Delta={Gen1Delta} Gen2Delta={Gen2Delta} TpQueue={ThreadPoolPendingWorkItems} TpThreads={ThreadPoolThreadCount} TpBusyWorkers={ThreadPoolBusyWorkerThreads} TpMaxWorkers={ThreadPoolMaxWorkerThreads} TpCompletedDelta={ThreadPoolCompletedWorkItemsDelta} OpenCircuits={OpenCircuits} ConnectedCircuits={ConnectedCircuits} DisconnectedRetainedCircuits={DisconnectedRetainedCircuits} SampleIntervalMs={SampleIntervalMs:F0}",
                cpuPercent,
                workingSetMb,
                privateMb,
                GC.GetTotalMemory(false) / 1024.0 / 1024.0,
                gcInfo.HeapSizeBytes / 1024.0 / 1024.0,
                gcInfo.PauseTimePercentage,
                gcPauseMs,
                gen0Delta,
                gen1Delta,
                gen2Delta,
                pendingWorkItems,
                threadPoolThreads,
                busyWorkerThreads,
                maxWorkerThreads,
                tpCompletedDelta,
                openCircuits,
                connectedCircuits,
                disconnectedRetained,
                elapsedMs);
        }

        // Storing the current readings last means that any failure earlier in the method leaves
        // the previous baseline in place.
        _lastTimestamp = now;
        _lastProcessorTime = currentProcessorTime;
        _lastGcPause = gcPauseTotal;
        _lastCompletedWorkItems = completedWorkItems;
        _lastGen0 = gen0;
        _lastGen1 = gen1;
        _lastGen2 = gen2;
    }
}
