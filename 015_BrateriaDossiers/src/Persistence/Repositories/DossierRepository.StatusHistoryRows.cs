/*
 * Loads the status history of several dossiers in one database query and returns it grouped by
 * dossier id, each group ordered by start time. Dossiers with no history rows get no key in the
 * result.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.BusinessDays;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Persistence.Context;
using System.Data.Common;
using Microsoft.EntityFrameworkCore;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    public async Task<IReadOnlyDictionary<int, IReadOnlyCollection<DossierThroughputStatusHistoryRow>>>
        GetStatusHistoryRowsForDossierIdsAsync(IEnumerable<int> dossierIds)
    {
        // Duplicate ids are dropped before filtering. ToList also fixes the input so it is
        // enumerated only once.
        var ids = dossierIds.Distinct().ToList();

        // Empty input returns an empty dictionary without querying the database.
        if (ids.Count == 0)
        {
            return new Dictionary<int, IReadOnlyCollection<DossierThroughputStatusHistoryRow>>();
        }

        // Ordering by StartDateUtc here keeps each later group in ascending start order. The rows
        // are read-only, so they are not tracked. DossierId is projected next to each row because
        // the row itself is not given the dossier id.
        var rows = await _dossierDbContext.DossierStatusHistory
            .Where(history => ids.Contains(history.DossierId))
            .OrderBy(history => history.StartDateUtc)
            .AsNoTracking()
            .Select(history => new
            {
                history.DossierId,
                Row = new DossierThroughputStatusHistoryRow
                {
                    StatusHistoryId = history.Id,
                    StatusKey = history.DossierStatusKey,
                    Status = history.StatusValueSnapshot,
                    Start = history.StartDateUtc,
                    End = history.EndDateUtc,
                    Comment = history.Comment
                }
            })
            .ToListAsync();

        // Grouping happens in memory. For ids [3, 3, 7] where only dossier 3 has history, the
        // result has the single key 3.
        return rows
            .GroupBy(row => row.DossierId)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyCollection<DossierThroughputStatusHistoryRow>)group.Select(row => row.Row).ToList());
    }

}
