using Brateria.AskReply.Domain.Entities;

namespace Brateria.AskReply.Domain.Abstractions.Repositories;

/// <summary>
/// Adds per-query lookup and bulk insert for search results.
/// </summary>
public interface ISearchResultRepository : IRepository<SearchResult>
{
    /// <summary>
    /// Retrieves the collection of search results that match the specified search query ID.
    /// </summary>
    /// <param name="searchQueryId">The unique identifier of the search query.</param>
    /// <returns>An enumerable collection of SearchResult objects that are associated with the specified search query ID.</returns>
    Task<IEnumerable<SearchResult>> GetBySearchQuery(Guid searchQueryId);

    /// <summary>
    /// Asynchronously adds a collection of search results to the repository.
    /// </summary>
    /// <param name="searchResults">The collection of search results to add.</param>
    /// <returns>A task that represents the asynchronous add operation.</returns>
    Task AddRange(IEnumerable<SearchResult> searchResults);
}
