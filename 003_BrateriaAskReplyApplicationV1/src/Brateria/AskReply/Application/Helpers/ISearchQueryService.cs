namespace Brateria.AskReply.Application.Helpers;

/// <summary>
/// Runs search queries: claims the next waiting ones and runs each in batches.
/// </summary>
public interface ISearchQueryService
{
    Task<IEnumerable<Domain.Entities.SearchQuery>> GetNextQueries(int amount);

    Task ProcessSearchQueryInBatches(Domain.Entities.SearchQuery searchQuery);
}
