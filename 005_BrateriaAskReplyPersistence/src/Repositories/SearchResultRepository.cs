/*
 * Stores and reads SearchResult rows through the injected AskReplyDbContext. Each write method
 * calls SaveChangesAsync right away, so every add, batch add or update commits on its own, and
 * AddRange writes a whole batch in one save.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.AskReply.Domain.Entities;
using Brateria.AskReply.Persistence.Context;

namespace Brateria.AskReply.Persistence.Repositories;
public class SearchResultRepository : ISearchResultRepository
{
    private readonly AskReplyDbContext _dbContext;

    public SearchResultRepository(AskReplyDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task AddEntity(SearchResult entity)
    {
        _dbContext.SearchResults.Add(entity);
        await _dbContext.SaveChangesAsync();
    }

    public async Task AddRange(IEnumerable<SearchResult> searchResults)
    {
        _dbContext.SearchResults.AddRange(searchResults);
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Throws KeyNotFoundException when no row matches, so callers never get null.
    /// </summary>
    public async Task<SearchResult> GetById(Guid id)
    {
        return await _dbContext.SearchResults.FirstOrDefaultAsync(q => q.Id == id)
            ?? throw new KeyNotFoundException($"SearchResult with id ${id} could not be found.");
    }

    /// <summary>
    /// Returns an empty list, not null, when the query has no results.
    /// </summary>
    public async Task<IEnumerable<SearchResult>> GetBySearchQuery(Guid searchQueryId)
    {
        return await _dbContext.SearchResults.Where(q => q.SearchQueryId == searchQueryId).ToListAsync();
    }

    /// <summary>
    /// Update attaches the entity and marks its properties modified, so every column is written
    /// back.
    /// </summary>
    public async Task UpdateEntity(SearchResult entity)
    {
        _dbContext.SearchResults.Update(entity);
        await _dbContext.SaveChangesAsync();
    }

}
