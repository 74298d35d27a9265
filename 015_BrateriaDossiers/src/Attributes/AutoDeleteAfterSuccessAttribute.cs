/*
 * A Hangfire job filter that sets the job's expiration timeout each time a state is applied; for
 * example (1, 30, 0) yields one hour thirty minutes.
 */
using Hangfire.Common;
using Hangfire.States;
using Hangfire.Storage;

namespace Brateria.Dossiers.Attributes;

public class AutoDeleteAfterSuccessAttribute : JobFilterAttribute, IApplyStateFilter
{
    private readonly TimeSpan _deleteAfter;

    public AutoDeleteAfterSuccessAttribute(int hours, int minutes, int seconds)
    {
        _deleteAfter = new TimeSpan(hours, minutes, seconds);
    }

    public void OnStateApplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
        context.JobExpirationTimeout = _deleteAfter;
    }

    /// <summary>
    /// Left empty, so un-applying a state leaves the timeout as set.
    /// </summary>
    public void OnStateUnapplied(ApplyStateContext context, IWriteOnlyTransaction transaction)
    {
    }
}
