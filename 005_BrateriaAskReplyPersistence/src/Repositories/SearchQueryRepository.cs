/*
 * Reads and writes SearchQuery rows through the injected AskReplyDbContext, and saves at once on
 * each add or update. GetPaged lets callers claim queries in state Created. It loads the oldest
 * candidates, then moves each one to PickedUp with a conditional update and keeps only the rows
 * that update changed.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.AskReply.Domain.Abstractions.Repositories;
using Brateria.AskReply.Domain.Entities;
using Brateria.AskReply.Persistence.Context;

namespace Brateria.AskReply.Persistence.Repositories;
public class SearchQueryRepository : ISearchQueryRepository
{
    private readonly AskReplyDbContext _dbContext;

    public SearchQueryRepository(AskReplyDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task AddEntity(SearchQuery entity)
    {
        _dbContext.SearchQueries.Add(entity);
        await _dbContext.SaveChangesAsync();

    }

    public async Task<IEnumerable<SearchQuery>> GetByDossierId(int dossierId)
    {
        return await _dbContext.SearchQueries.Where(q => q.DossierId == dossierId).ToListAsync();
    }

    /// <summary>
    /// Throws KeyNotFoundException instead of returning null when no row has this id.
    /// </summary>
    public async Task<SearchQuery> GetById(Guid id)
    {
        return await _dbContext.SearchQueries.FirstOrDefaultAsync(q => q.Id == id)
            ?? throw new KeyNotFoundException($"SearchQuery with id ${id} could not be found.");
    }

    /// <summary>
    /// With pageSize 10 and only 3 Created rows, at most 3 are returned.
    /// </summary>
    public async Task<IEnumerable<SearchQuery>> GetPaged(int pageSize)
    {
        var candidates = await _dbContext.SearchQueries
            .Where(x => x.State == Domain.Enums.SearchQueryState.Created)
            .OrderBy(q => q.CreatedOn)
            .Take(pageSize)
            .Include(q => q.ActionPayloads)
            .ToListAsync();

        var claimed = new List<SearchQuery>();
        foreach (var item in candidates)
        {
            // The State == Created filter turns this into a compare-and-set. A row already moved
            // out of Created matches nothing, 0 rows change, and the item is skipped.
            var rowsAffected = await _dbContext.SearchQueries
                .Where(q => q.Id == item.Id && q.State == Domain.Enums.SearchQueryState.Created)
                .ExecuteUpdateAsync(setters => setters.SetProperty(x => x.State, Domain.Enums.SearchQueryState.PickedUp));

            // Claimed entities were loaded before the update, so their in-memory State still reads
            // Created.
            if (rowsAffected == 1) { claimed.Add(item); }
        }

        return claimed;
    }

    public async Task UpdateEntity(SearchQuery entity)
    {
        _dbContext.SearchQueries.Update(entity);
        await _dbContext.SaveChangesAsync();
    }
}
