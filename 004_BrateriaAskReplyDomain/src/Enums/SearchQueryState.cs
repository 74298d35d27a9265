namespace Brateria.AskReply.Domain.Enums;

public enum SearchQueryState
{
    /// <summary>
    /// Numbering starts at 1, so a zero value is not a defined state.
    /// </summary>
    New = 1,
    Pending = 2,
    InProgress = 3,
    Completed = 4,
    Error = 5,
    Throttled = 6,

    // The names the search query run uses: a new query waits as Created (Scheduled) until a
    // worker claims it (PickedUp) and runs it; a run that breaks ends Failed.
    Created = New,
    Scheduled = New,
    PickedUp = InProgress,
    Failed = Error
}
