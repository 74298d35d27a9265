using Brateria.AskReply.Application.V1.SearchQuery.Models.Results;

namespace Brateria.AskReply.Application.Helpers;

/// <summary>
/// Scroll search over the dossier documents of the search index.
/// </summary>
public interface IElasticService
{
    /// <summary>
    /// Searches the documents of one dossier for the query text and opens a scroll that stays
    /// alive for <paramref name="scrollDuration"/> (such as "1m").
    /// </summary>
    Task<ScrollSearchInitiateResult<T>> InitiateScrollSearchAsync<T>(string dossierId, string query, string scrollDuration)
        where T : class;

    /// <summary>
    /// The next page of an open scroll; an empty page means the scroll is done.
    /// </summary>
    Task<ScrollSearchResult<T>> GetSearchResultsByScrollIdAsync<T>(string scrollId, string? scrollDuration)
        where T : class;
}
