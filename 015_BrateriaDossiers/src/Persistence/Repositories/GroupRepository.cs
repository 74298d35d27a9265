/*
 * Reads and writes groups and their links to dossiers through the injected EF Core context, and
 * each write saves at once. The reads that return a group with its dossiers load it by external
 * id, together with the assigned dossiers that belong to the given tenant and are not removed,
 * plus each dossier's creating user. Two further queries then enrich those dossiers in memory:
 * ApplyProgressPercentagesAsync sets completion percentages from one grouped document query, and
 * PopulateStatusHistoryAsync attaches ordered status history from one history query.
 * GetGroupIncludingFilteredDossiers picks a query shape from the search term and status ids it is
 * given. With neither filter, it falls back to GetGroupIncludingDossiers.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class GroupRepository : IGroupRepository
{
    private readonly IDossiersDbContext _context;

    public GroupRepository(IDossiersDbContext context)
    {
        _context = context;
    }

    /// <summary>
    /// The Id is read only after SaveChangesAsync, which is when EF Core writes a store-generated
    /// key back onto the tracked entity.
    /// </summary>
    public async Task<int> CreateGroupAsync(Group group)
    {
        _context.Groups.Add(group);
        await _context.SaveChangesAsync();

        return group.Id;
    }

    public async Task DeleteGroup(Guid externalGroupId)
    {
        var group = _context.Groups.FirstOrDefault(g => g.ExternalId == externalGroupId);

        // An unknown external id is a silent no-op and nothing is saved.
        if (group is null)
            return;

        _context.Groups.Remove(group);

        await _context.SaveChangesAsync();
    }
    
    public async Task<List<Group>> GetAllGroupsByDossierId(int dossierId)
    {
        // Groups must be included, or the dossier's Groups collection would not be loaded and the
        // result would be empty.
        var dossier = await _context.Dossiers
            .Include(x => x.Groups)
            .FirstOrDefaultAsync(x => x.Id == dossierId);

        // A missing dossier yields an empty list rather than null.
        return dossier?.Groups.ToList() ?? [];
    }

    public async Task<Group> GetGroupByExternalGroupId(Guid externalGroupId)
    {
        // SingleOrDefaultAsync returns null when no group matches and throws when more than one
        // shares the external id.
        return await _context.Groups
            .Where(g => g.ExternalId == externalGroupId)
            .SingleOrDefaultAsync();
    }

    public async Task<Group?> GetGroupIncludingFilteredDossiers(Guid externalGroupId, Guid externalTenantId,
        string? searchTerm, List<Guid>? statusIds)
    {
        // The search term and the status ids each add their own Where inside the filtered Include,
        // so the group row itself is never filtered out by them; a group with no matching dossiers
        // comes back with an empty AssignedDossiers.
        if (searchTerm is not null)
        {
            // Pre-compute the parsing operations outside the query to avoid EF Core translation issues
            // Store the results in local variables that EF Core can capture
            var isNumeric = int.TryParse(searchTerm, out var dossierId);
            // A term can match in several ways at once. For example, "ab" becomes the LIKE pattern
            // "%ab%" and is neither numeric nor a date, so only the name comparison can match.
            var dateTime = ParseDate(searchTerm);
            
            // If it's a DateTime, convert to DateOnly for proper comparison
            var dateOnly = dateTime.HasValue ? DateOnly.FromDateTime(dateTime.Value) : (DateOnly?)null;

            // Check if statusIds are provided and determine which query to use
            if (statusIds is not null && statusIds.Count > 0)
            {
                // Query path with UserStatusKey filtering
                var groupWithStatusFilterQuery = _context.Groups
                    .Where(g => g.ExternalId == externalGroupId)
                    .Include(g => g.AssignedDossiers
                        .Where(a => a.Tenant.ExternalId == externalTenantId)
                        .Where(d => !d.IsRemoved)
                        .Where(d => EF.Functions.Like(d.Name, string.Format("%{0}%", searchTerm))
                                    || (dateOnly.HasValue && d.Deadline == dateOnly.Value)
                                    || (dateTime.HasValue && d.CreatedAt.Date == dateTime.Value)
                                    || (isNumeric && d.Id == dossierId))
                        .Where(d => statusIds.Contains(d.UserStatusKey)))
                    .ThenInclude(d => d.CreatedByUser);

                // The result is null only when no group has this external id.
                var groupWithStatusFilter = await groupWithStatusFilterQuery.FirstOrDefaultAsync();

                // Enrichment runs after the query because progress and history come from separate
                // tables keyed by the loaded dossier ids.
                if (groupWithStatusFilter is not null)
                {
                    await ApplyProgressPercentagesAsync(groupWithStatusFilter);
                    await PopulateStatusHistoryAsync(groupWithStatusFilter);
                }

                return groupWithStatusFilter;
            }
            else
            {
                // Query path without status filtering
                var groupWithoutStatusFilterQuery = _context.Groups
                    .Where(g => g.ExternalId == externalGroupId)
                    .Include(g => g.AssignedDossiers
                        .Where(a => a.Tenant.ExternalId == externalTenantId)
                        .Where(d => !d.IsRemoved)
                        .Where(d => EF.Functions.Like(d.Name, string.Format("%{0}%", searchTerm))
                                    || (dateOnly.HasValue && d.Deadline == dateOnly.Value)
                                    || (dateTime.HasValue && d.CreatedAt.Date == dateTime.Value)
                                    || (isNumeric && d.Id == dossierId)))
                    .ThenInclude(d => d.CreatedByUser);

                var groupWithoutStatusFilter = await groupWithoutStatusFilterQuery.FirstOrDefaultAsync();

                if (groupWithoutStatusFilter is not null)
                {
                    await ApplyProgressPercentagesAsync(groupWithoutStatusFilter);
                    await PopulateStatusHistoryAsync(groupWithoutStatusFilter);
                }

                return groupWithoutStatusFilter;
            }
        }
        else if (statusIds is not null && statusIds.Count > 0)
        {
            // No search term but has status filtering
            var groupWithStatusFilterNoTermQuery = _context.Groups
                .Where(g => g.ExternalId == externalGroupId)
                .Include(g => g.AssignedDossiers
                    .Where(a => a.Tenant.ExternalId == externalTenantId)
                    .Where(d => !d.IsRemoved)
                    .Where(d => statusIds.Contains(d.UserStatusKey)))
                .ThenInclude(d => d.CreatedByUser);

            var groupWithStatusFilterNoTerm = await groupWithStatusFilterNoTermQuery.FirstOrDefaultAsync();

            if (groupWithStatusFilterNoTerm is not null)
            {
                await ApplyProgressPercentagesAsync(groupWithStatusFilterNoTerm);
                await PopulateStatusHistoryAsync(groupWithStatusFilterNoTerm);
            }

            return groupWithStatusFilterNoTerm;
        }
        else
        {
            // With no search term and no status ids, this is the unfiltered tenant query.
            return await GetGroupIncludingDossiers(externalGroupId, externalTenantId);
        }
    }

    /// <summary>
    /// Parses a string into a DateTime if it's in a valid date format, otherwise returns null
    /// </summary>
    /// <param name="maybeDate">The string that might contain a date</param>
    /// <returns>A DateTime if parsing succeeded, otherwise null</returns>
    private static DateTime? ParseDate(string maybeDate)
    {
        // Parsing goes through DateTime.TryParse with the current culture; any text it rejects
        // gives null, which disables both date comparisons.
        return DateTime.TryParse(maybeDate, out var parsedDate) 
            ? parsedDate 
            : default(DateTime?);
    }

    public async Task<Group> GetGroupIncludingDossiers(Guid externalGroupId, Guid externalTenantId)
    {
        // The filtered Include keeps only dossiers whose tenant matches and which are not removed;
        // ThenInclude loads each kept dossier's creating user.
        var group = await _context.Groups
            .Where(g => g.ExternalId == externalGroupId)
            .Include(g => g.AssignedDossiers
                .Where(a => a.Tenant.ExternalId == externalTenantId)
                .Where(d => !d.IsRemoved))
            .ThenInclude(d => d.CreatedByUser)
            .FirstOrDefaultAsync();

        if (group is not null)
        {
            await ApplyProgressPercentagesAsync(group);
            await PopulateStatusHistoryAsync(group);
        }

        return group;
    }

    private async Task PopulateStatusHistoryAsync(Group group)
    {
        // A null group or an empty dossier list needs no query.
        if (group?.AssignedDossiers.Count is null or 0)
        {
            return;
        }

        // Dossiers are reduced to one per Id, so each id is queried once and assigned its history
        // once.
        var dossiers = group.AssignedDossiers
            .GroupBy(dossier => dossier.Id)
            .Select(dossiersById => dossiersById.First())
            .ToList();

        var dossierIds = dossiers.Select(dossier => dossier.Id).ToList();
        
        // Sorting by StartDateUtc happens in the database before grouping in memory, so each
        // dossier's list keeps ascending start order. AsNoTracking keeps these rows out of the
        // change tracker.
        var statusHistoryByDossierId = (await _context.DossierStatusHistory
                .AsNoTracking()
                .Where(history => dossierIds.Contains(history.DossierId))
                .OrderBy(history => history.StartDateUtc)
                .ToListAsync())
            .GroupBy(history => history.DossierId)
            .ToDictionary(history => history.Key, history => history.ToList() as ICollection<DossierStatusHistory>);

        foreach (var dossier in dossiers)
        {
            // Dossiers with no history rows get an empty collection, never null.
            dossier.StatusHistory = statusHistoryByDossierId.GetValueOrDefault(dossier.Id) ?? [];
        }
    }

    private async Task ApplyProgressPercentagesAsync(Group group)
    {
        if (group?.AssignedDossiers.Count is null or 0)
        {
            return;
        }

        var dossierIds = group.AssignedDossiers.Select(d => d.Id).ToList();

        // Counting is grouped server-side, so one row per dossier returns instead of every
        // document. Zip extensions, deleted documents and removed documents are excluded;
        // IsRemoved != true treats a null flag as not removed.
        var documentProgressByDossierId = await _context.Documents
            .Where(doc => dossierIds.Contains(doc.DossierId))
            .Where(doc => !FileExtensionConstants.ZipFileTypes.Contains(doc.OriginalFileExtension))
            .Where(doc => !doc.IsDeleted)
            .Where(doc => doc.IsRemoved != true)
            .GroupBy(doc => doc.DossierId)
            .Select(documents => new
            {
                DossierId = documents.Key,
                TotalCount = documents.Count(),
                CompletedCount = documents.Count(doc => doc.ErrorState == null
                    && doc.ProcessState == null
                    && (doc.State == DocumentState.Anonymized || doc.State == DocumentState.Locked)),
            })
            .ToDictionaryAsync(progress => progress.DossierId);

        foreach (var assignedDossier in group.AssignedDossiers)
        {
            // Dossiers with no qualifying documents produce no group row and are set to 0.
            if (!documentProgressByDossierId.TryGetValue(assignedDossier.Id, out var progress))
            {
                assignedDossier.ProgressPercentage = 0;
                continue;
            }

            // For example, 2 completed of 3 gives 66.666…, which rounds to 66.67. The zero check
            // keeps the division from running on an empty total.
            assignedDossier.ProgressPercentage = progress.TotalCount == 0
                ? 0
                : Math.Round((double)progress.CompletedCount / progress.TotalCount * 100, 2);
        }
    }

    public async Task<List<Group>> GetGroupsByExternalGroupIdsAsync(IEnumerable<Guid> groupExternalIds)
    {
        // The id sequence is translated into a Contains filter. Ids without a group are simply
        // absent from the result, and no ordering is applied.
        var groups = await _context.Groups
            .Where(u => groupExternalIds.Contains(u.ExternalId))
            .ToListAsync();

        return groups;
    }

    public async Task DeleteGroupsByDossierId(int dossierId)
    {
        // Groups is included so EF Core knows which links exist before they are cleared.
        var dossier = await _context.Dossiers
            .Include(d => d.Groups)
            .FirstOrDefaultAsync(d => d.Id == dossierId);

        if (dossier is not null)
        {
            // Clearing the loaded navigation drops this dossier's group links when saved; if the
            // dossier is missing, nothing is saved.
            dossier.Groups.Clear();
            await _context.SaveChangesAsync();
        }
    }
}
