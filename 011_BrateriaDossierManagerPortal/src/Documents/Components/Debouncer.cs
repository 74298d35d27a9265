/*
 * Runs an async action only after a set number of milliseconds pass with no newer Debounce call.
 * Each call stores the action and restarts a one-shot timer, whose callback runs the latest stored
 * action unless the object is disposed.
 */
using System.Threading;

namespace Brateria.DossierManager.Portal.Documents.Components;

public class Debouncer : IDisposable
{
    private Timer _timer;
    private readonly int _interval;
    private Func<Task> _action;
    private bool _disposed;

    public Debouncer(int interval = 300)
    {
        _interval = interval;
    }

    public void Debounce(Func<Task> action)
    {
        _action = action;

        // Replacing the old timer restarts the wait; with the default 300, three calls 100 ms
        // apart fire once, 300 ms after the last.
        _timer?.Dispose();

        // An infinite period makes the timer fire once.
        _timer = new Timer(OnTimerElapsed, null, _interval, Timeout.Infinite);
    }

    private async void OnTimerElapsed(object state)
    {
        if (_disposed) return;

        try
        {
            var action = _action;
            if (action != null)
            {
                await action();
            }
        }
        catch (Exception)
        {
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            if (disposing)
            {
                _timer?.Dispose();
            }
            _disposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
