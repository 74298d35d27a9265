using Brateria.AskReply.Domain.Entities;

namespace Brateria.AskReply.Domain.Abstractions.Repositories;

/// <summary>
/// Adds dossier-scoped and size-limited lookups for queries.
/// </summary>
public interface ISearchQueryRepository : IRepository<SearchQuery>
{
    /// <summary>
    /// Retrieves a collection of search queries based on the specified dossier identifier.
    /// </summary>
    /// <param name="dossierId">The unique identifier of the dossier used to filter the search queries.</param>
    /// <returns>A task that represents the asynchronous operation, containing an enumerable collection of SearchQuery objects.</returns>
    Task<IEnumerable<SearchQuery>> GetByDossierId(int dossierId);

    /// <summary>
    /// Asynchronously retrieves a paged collection of search queries.
    /// </summary>
    /// <param name="pageSize">The number of search queries to retrieve per page.</param>
    /// <returns>An enumerable collection of search queries, where the number of queries is limited by the specified page size.</returns>
    Task<IEnumerable<SearchQuery>> GetPaged(int pageSize);
}
