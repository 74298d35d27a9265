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
    Error = 5
}
