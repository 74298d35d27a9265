/*
 * Checks the debouncer's two promises: a burst of Debounce calls runs only the last action, and
 * Dispose stops an action that is still pending.
 */
using Brateria.DossierManager.Portal.Documents.Components;
using Xunit;

namespace Brateria.Tests.Portal.Documents;

/// <summary>
/// The search box's debouncer: calls made in quick succession run only the last action, once,
/// after the interval.
/// </summary>
public class DebouncerTests
{
    [Fact]
    public async Task Only_the_last_of_quick_calls_runs()
    {
        using var debouncer = new Debouncer(interval: 100);
        var runs = new List<string>();
        // The last action completes this source, so the test waits for the actual run instead of
        // guessing at timing.
        var done = new TaskCompletionSource();

        debouncer.Debounce(() => { runs.Add("first"); return Task.CompletedTask; });
        debouncer.Debounce(() => { runs.Add("second"); return Task.CompletedTask; });
        debouncer.Debounce(() => { runs.Add("last"); done.TrySetResult(); return Task.CompletedTask; });

        await done.Task.WaitAsync(TimeSpan.FromSeconds(5));
        // Waits a little longer after the last action has run, so that an earlier action that was
        // not dropped would have had time to run before the list is checked.
        await Task.Delay(300);

        Assert.Equal(["last"], runs);
    }

    [Fact]
    public async Task A_disposed_debouncer_runs_nothing()
    {
        var debouncer = new Debouncer(interval: 50);
        var ran = false;

        debouncer.Debounce(() => { ran = true; return Task.CompletedTask; });
        debouncer.Dispose();
        // 300 ms is six intervals of 50 ms, plenty of time for the action to have fired if Dispose
        // had not stopped it.
        await Task.Delay(300);

        Assert.False(ran);
    }
}
