/*
 * Limits how many Foxit documents are processed at once using one static SemaphoreSlim, sized from
 * FoxIt:MaxConcurrentDocuments (default 8). Only the first instance constructed sizes it; later
 * instances reuse it whatever they read from configuration. EnterAsync waits for a free slot and
 * returns a Slot whose disposal frees it again.
 */
using Microsoft.Extensions.Configuration;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.Files.Services;

[SingletonLifetime]
internal sealed class FoxitDocumentGate : IFoxitDocumentGate
{
    private const int DefaultMaxConcurrentDocuments = 8;
    private static readonly object _sync = new();
    private static SemaphoreSlim _slots;

    public FoxitDocumentGate(IConfiguration configuration)
    {
        var configured = configuration.GetValue<int?>("FoxIt:MaxConcurrentDocuments") ?? DefaultMaxConcurrentDocuments;
        // A configured value of 0 or less is raised to 1.
        var max = Math.Max(1, configured);

        lock (_sync)
        {
            _slots ??= new SemaphoreSlim(max, max);
        }
    }

    public async Task<IDisposable> EnterAsync(CancellationToken cancellationToken)
    {
        var slots = _slots;
        await slots.WaitAsync(cancellationToken);
        return new Slot(slots);
    }

    private sealed class Slot : IDisposable
    {
        private SemaphoreSlim _slots;

        public Slot(SemaphoreSlim slots)
        {
            _slots = slots;
        }

        public void Dispose()
        {
            // Swapping the field to null means only the first Dispose releases the semaphore, so a
            // repeated Dispose cannot free an extra slot.
            Interlocked.Exchange(ref _slots, null)?.Release();
        }
    }
}
