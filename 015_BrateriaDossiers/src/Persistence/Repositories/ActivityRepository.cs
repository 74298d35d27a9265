/*
 * Stores and queries document activity records through the dossiers database context, one instance
 * per scope. The save methods add entities and commit at once, while GetAsync builds a filtered
 * query step by step and runs it in a single ToListAsync call.
 */
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

using Common.Crosscutting.Attributes.ServiceLifetime;
using Domain.Abstractions;
using Domain.Entities;
using Microsoft.EntityFrameworkCore;

[ScopedLifetime]
internal sealed class ActivityRepository : IActivityRepository
{
    private readonly IDossiersDbContext _dbContext;

    public ActivityRepository(IDossiersDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task SaveAsync(DocumentActivity activity)
    {
        _dbContext.DocumentActivities.Add(activity);
        await _dbContext.SaveChangesAsync();
    }

    public async Task SaveManyAsync(IEnumerable<DocumentActivity> activities)
    {
        // One SaveChangesAsync commits the whole batch together rather than once per activity.
        _dbContext.DocumentActivities.AddRange(activities);
        await _dbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Each optional filter given is combined with the dossier filter, and a null filter is
    /// skipped; both timestamp bounds are inclusive.
    /// </summary>
    public async Task<List<DocumentActivity>> GetAsync(int dossierId, DateTime? fromTimestamp = null, DateTime? untilTimestamp = null, Guid? documentId = null, bool sortAscending = false)
    {
        var query = _dbContext.DocumentActivities.Where(a => a.DossierId == dossierId);

        if (documentId.HasValue)
        {
            query = query.Where(a => a.DocumentId == documentId.Value);
        }

        if (fromTimestamp.HasValue)
        {
            query = query.Where(a => a.TimeStamp >= fromTimestamp.Value);
        }

        if (untilTimestamp.HasValue)
        {
            query = query.Where(a => a.TimeStamp <= untilTimestamp.Value);
        }

        // Newest first by default, so an activity at 10:05 comes before one at 10:00.
        query = sortAscending
            ? query.OrderBy(a => a.TimeStamp)
            : query.OrderByDescending(a => a.TimeStamp);

        return await query.ToListAsync();
    }
}
