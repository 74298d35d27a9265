/*
 * Search query states; values start at 1, so 0 names none.
 */
namespace Brateria.AskReply.Contracts.V1.SearchQuery.Enums;

public enum SearchQueryState
{
    Scheduled = 1,
    Throttled = 2,
    InProgress = 3,
    Completed = 4,
    Failed = 5
}
