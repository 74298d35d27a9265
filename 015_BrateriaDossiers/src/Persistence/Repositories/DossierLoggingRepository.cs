/*
 * Reads, appends and removes a dossier's log entries through the shared dossiers context, with
 * reads ordered by TimeStamp, newest first.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class DossierLoggingRepository(IDossiersDbContext dossiersDbContext) : IDossierLoggingRepository
{
    private readonly IDossiersDbContext _dossierDbContext = dossiersDbContext;
    /// <summary>
    /// Yields null when the dossier has no logs.
    /// </summary>
    public async Task<Log> GetLastLog(int dossierId)
    {
        return await _dossierDbContext.Logs.Where(l => l.DossierId == dossierId).OrderByDescending(l => l.TimeStamp).FirstOrDefaultAsync();
    }

    public async Task InsertLogs(int dossierId, List<Log> logs)
    {
        // Entries are added exactly as given and saved together in one call.
        await _dossierDbContext.Logs.AddRangeAsync(logs);
        await _dossierDbContext.SaveChangesAsync();
    }

    public Task<List<Log>> GetLogs(int dossierId, int? count = null)
    {
        var logquery = _dossierDbContext.Logs.Where(l => l.DossierId == dossierId).OrderByDescending(l => l.TimeStamp);

        // Without count all logs are returned; with it only the newest count entries.
        return !count.HasValue ? logquery.ToListAsync() : logquery.Take(count.Value).ToListAsync();
    }
    public async Task DeleteLogs(int dossierId)
    {
        // This bulk delete runs in the database and bypasses the change tracker.
        await _dossierDbContext.Logs.Where(l => l.DossierId == dossierId).ExecuteDeleteAsync();
        await _dossierDbContext.SaveChangesAsync();
    }
}
