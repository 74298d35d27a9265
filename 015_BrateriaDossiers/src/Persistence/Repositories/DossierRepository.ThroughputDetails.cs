/*
 * Builds paged throughput records for a tenant's dossiers, combining live dossiers from the main
 * dossier set with removed dossiers kept as stats rows, and attaching each record's status history
 * and dated metric snapshots. The public query narrows live dossiers by user, group and deadline,
 * merges exact-number and full-text matches, then filters the merged records in memory by status
 * and date. Removed dossiers come from a separate stats lookup and are appended only when their
 * number is not already present. Metric snapshots for every record are fetched in one batch and
 * cut to the requested date range before the total is counted and the page is taken.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    public async Task<(IReadOnlyCollection<DossierThroughputDetails> Dossiers, int TotalCount)> GetFilteredDossierThroughputDetailsAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        IReadOnlyCollection<Guid> groupExternalIds,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus> selectedDeadlines,
        DateOnly? startDate,
        DateOnly? endDate,
        bool includeRemovedDossiers,
        int? pageNumber,
        int? pageSize)
    {
        // The day is taken in UTC, so every deadline comparison in this query uses the UTC
        // calendar date.
        var today = DateOnly.FromDateTime(DateTime.UtcNow);
        // Near expiry means a deadline after today and no more than ten days ahead; with today as
        // day D, deadlines on D+1 through D+10 qualify and one on D does not.
        var nearExpiryThreshold = today.AddDays(10);

        // A null user id applies no user filter; otherwise a dossier matches when that user
        // created it or is among its assigned users.
        var liveDossiersQuery = _dossierDbContext.Dossiers.AsNoTracking()
            .Where(dossiersDossier => externalUserId == null || dossiersDossier.CreatedByUser.ExternalId == externalUserId
                || dossiersDossier.AssignedUsers.Any(applicationUser => applicationUser.ExternalId == externalUserId));

        // An empty group list applies no group filter; otherwise a dossier needs at least one
        // group whose external id is in the list.
        if (groupExternalIds.Count > 0)
        {
            liveDossiersQuery = liveDossiersQuery.Where(dossiersDossier => dossiersDossier.Groups!.Any(group => groupExternalIds.Contains(group.ExternalId)));
        }

        // Only one deadline state takes effect, picked in the order WithinTerm, NearExpiry,
        // Expired, the same precedence used by the other deadline filters in this class.
        liveDossiersQuery = selectedDeadlines.Contains(DeadlineStatus.WithinTerm)
                        ? liveDossiersQuery.Where(dossiersDossier => dossiersDossier.Deadline > today)
                        : selectedDeadlines.Contains(DeadlineStatus.NearExpiry)
                            ? liveDossiersQuery.Where(dossiersDossier => dossiersDossier.Deadline > today && dossiersDossier.Deadline <= nearExpiryThreshold)
                            : selectedDeadlines.Contains(DeadlineStatus.Expired)
                                ? liveDossiersQuery.Where(dossiersDossier => dossiersDossier.Deadline < today)
                                : liveDossiersQuery;

        // Both match queries start from the same user, group and deadline filtered query, so those
        // filters hold for exact and full-text results alike.
        var exactMatches = await GetDossierDetailsByExactNumberAsync(
            liveDossiersQuery,
            externalTenantId,
            searchTerm);

        var fullTextMatches = await GetDossierDetailsByFullTextQueryAsync(
            liveDossiersQuery,
            externalTenantId,
            statusIds,
            startDate,
            endDate,
            searchTerm);

        // Full-text matches come first in the concatenation, so when both searches return the same
        // dossier number the full-text record is the one kept.
        var matchingDossiersById = fullTextMatches
            .Concat(exactMatches)
            .GroupBy(dossier => dossier.DossierNumber)
            .Select(group => group.First())
            .ToDictionary(dossier => dossier.DossierNumber);

        // Status history is attached here because the status and date filters below read the
        // current status key and the status rows.
        var liveMatchingDossiers = await AttachStatusRowsAsync(matchingDossiersById.Values.ToList());

        // Removed dossiers are read from the stats rows only when requested; otherwise an empty
        // array keeps the later merge steps uniform.
        var deletedStatsDossiers = includeRemovedDossiers
            ? await GetDeletedDossierStatsDetailsAsync(
                externalTenantId,
                externalUserId,
                searchTerm,
                statusIds,
                selectedDeadlines,
                startDate,
                endDate,
                today,
                nearExpiryThreshold)
            : Array.Empty<DossierThroughputDetails>();

        // The status filter keeps dossiers with no current status key even when status ids are
        // given. Sorting is newest creation first, with a missing creation time sorting last and
        // equal times broken by the higher dossier number.
        var allMatchingDossiers = liveMatchingDossiers
            .Where(dossier => statusIds is not { Count: > 0 } || dossier.CurrentStatusKey == null || statusIds.Contains(dossier.CurrentStatusKey.Value))
            .Where(dossier => IsInDateRange(dossier, startDate, endDate))
            .OrderByDescending(dossier => dossier.CreatedAtUtc ?? DateTime.MinValue)
            .ThenByDescending(dossier => dossier.DossierNumber)
            .ToList();

        // One query loads snapshots for every live match and every removed dossier, so the removed
        // records' earlier snapshots are replaced by this map.
        var metricSnapshotsByDossierId = await GetMetricSnapshotsByDossierIdsAsync(
            liveMatchingDossiers.Select(dossier => dossier.DossierNumber)
                .Concat(deletedStatsDossiers.Select(dossier => dossier.DossierNumber)));

        // Each record gets its full snapshot history with the latest as the single snapshot, then
        // both are narrowed to the date range, which may leave the list empty and the snapshot
        // null.
        var enrichedLiveDossiers = allMatchingDossiers
            .Select(dossier => FilterMetricSnapshotsByDateRange(dossier with
            {
                MetricSnapshot = metricSnapshotsByDossierId.GetValueOrDefault(dossier.DossierNumber)?.LastOrDefault(),
                MetricSnapshots = metricSnapshotsByDossierId.GetValueOrDefault(dossier.DossierNumber) ?? []
            }, startDate, endDate))
            .ToList();

        var enrichedDeletedDossiers = deletedStatsDossiers
            .Select(dossier => FilterMetricSnapshotsByDateRange(dossier with
            {
                MetricSnapshot = metricSnapshotsByDossierId.GetValueOrDefault(dossier.DossierNumber)?.LastOrDefault(),
                MetricSnapshots = metricSnapshotsByDossierId.GetValueOrDefault(dossier.DossierNumber) ?? []
            }, startDate, endDate))
            .ToList();

        // Live dossiers flagged as removed stay only when removed dossiers are requested.
        var allDossiers = enrichedLiveDossiers
            .Where(dossier => !dossier.IsRemoved || includeRemovedDossiers)
            .ToList();

        // A removed dossier is appended only when no live record has its number, so live records
        // win and removed ones follow them, keeping the stats lookup's order.
        allDossiers = allDossiers
            .Concat(enrichedDeletedDossiers.Where(deletedDossier => allDossiers.All(dossier => dossier.DossierNumber != deletedDossier.DossierNumber)))
            .ToList();

        // The total is taken before paging, so it counts every matching record, not just the
        // returned page.
        var totalCount = allDossiers.Count;
        // Without a page number everything is returned, even if a page size is given. Without a
        // page size the page holds 20. Page 3 with size 10 skips 20 and takes 10; page 0 or below
        // skips nothing.
        var dossiers = (pageNumber.HasValue ? pageSize.HasValue ? allDossiers.Skip(Math.Max(0, (pageNumber.Value - 1) * pageSize.Value)).Take(pageSize.Value) : allDossiers.Skip(Math.Max(0, (pageNumber.Value - 1) * 20)).Take(20) : allDossiers)
            .ToList();

        return (dossiers, totalCount);
    }

    /// <summary>
    /// Finds dossiers that have metric rows in the date range but are not in the given set of
    /// dossier numbers, returning live details first and then removed details for numbers with no
    /// live match.
    /// </summary>
    private async Task<IReadOnlyCollection<DossierThroughputDetails>> GetMetricOnlyDossierDetailsAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        IReadOnlyCollection<Guid> groupExternalIds,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines,
        DateOnly? startDate,
        DateOnly? endDate,
        bool includeRemovedDossiers,
        DateOnly today,
        DateOnly nearExpiryThreshold,
        IReadOnlySet<int> existingDossierNumbers)
    {
        var existingDossierNumbersList = existingDossierNumbers.ToList();

        // Rows are sorted newest date first so that the first row in each dossier's group below is
        // that dossier's latest metric inside the range.
        var metricRows = await _dossierDbContext.MetricsDossier
            .Where(metric => !existingDossierNumbersList.Contains(metric.DossierId))
            .Where(metric => !startDate.HasValue || metric.Date >= startDate.Value)
            .Where(metric => !endDate.HasValue || metric.Date <= endDate.Value)
            .OrderByDescending(metric => metric.Date)
            .AsNoTracking()
            .ToListAsync();

        var latestMetricsByDossierId = metricRows
            .GroupBy(metric => metric.DossierId)
            .ToDictionary(group => group.Key, group => group.First());

        // With no metric rows there is nothing to match, so both dossier lookups are skipped.
        if (latestMetricsByDossierId.Count == 0)
        {
            return Array.Empty<DossierThroughputDetails>();
        }

        var liveDetails = await GetMetricOnlyLiveDossierDetailsAsync(
            externalTenantId,
            externalUserId,
            groupExternalIds,
            searchTerm,
            statusIds,
            selectedDeadlines,
            includeRemovedDossiers,
            today,
            nearExpiryThreshold,
            latestMetricsByDossierId);

        if (!includeRemovedDossiers)
        {
            return liveDetails;
        }

        // Removed details are looked up only for metric dossier numbers that produced no live
        // record, so a dossier never appears in both lists.
        var liveDossierNumbers = liveDetails.Select(dossier => dossier.DossierNumber).ToHashSet();
        var removedDetails = await GetMetricOnlyStatsDossierDetailsAsync(
            externalTenantId,
            externalUserId,
            searchTerm,
            statusIds,
            selectedDeadlines,
            today,
            nearExpiryThreshold,
            latestMetricsByDossierId.Where(metric => !liveDossierNumbers.Contains(metric.Key))
                .ToDictionary(metric => metric.Key, metric => metric.Value));

        return liveDetails.Concat(removedDetails).ToList();
    }

    /// <summary>
    /// Returns live dossiers in the tenant that have an entry in the latest-metric map, each
    /// carrying that one metric as both its snapshot and its only history entry.
    /// </summary>
    private async Task<IReadOnlyCollection<DossierThroughputDetails>> GetMetricOnlyLiveDossierDetailsAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        IReadOnlyCollection<Guid> groupExternalIds,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines,
        bool includeRemovedDossiers,
        DateOnly today,
        DateOnly nearExpiryThreshold,
        IReadOnlyDictionary<int, MetricDossier> latestMetricsByDossierId)
    {
        // The user condition here requires the user to be assigned to the dossier; unlike the main
        // query it does not also accept the dossier's creator.
        var query = _dossierDbContext.Dossiers
            .Where(dossiersDossier => dossiersDossier.Tenant.ExternalId == externalTenantId)
            .Where(dossiersDossier => includeRemovedDossiers || !dossiersDossier.IsRemoved)
            .Where(dossiersDossier => dossiersDossier.AssignedUsers.Any(applicationUser => applicationUser.ExternalId == externalUserId));

        // The status filter uses the key stored on the dossier itself, not the status history.
        if (statusIds is { Count: > 0 })
        {
            query = query.Where(dossiersDossier => statusIds.Contains(dossiersDossier.UserStatusKey));
        }

        // Only the first deadline state found in the order WithinTerm, NearExpiry, Expired takes
        // effect; other selected states are ignored. A deadline equal to today counts as neither
        // within term nor expired. An empty list applies no filter.
        query = selectedDeadlines.Contains(DeadlineStatus.WithinTerm)
                        ? query.Where(dossiersDossier => dossiersDossier.Deadline != null && dossiersDossier.Deadline > today)
                        : selectedDeadlines.Contains(DeadlineStatus.NearExpiry)
                            ? query.Where(dossiersDossier => dossiersDossier.Deadline != null && dossiersDossier.Deadline > today && dossiersDossier.Deadline <= nearExpiryThreshold)
                            : selectedDeadlines.Contains(DeadlineStatus.Expired)
                                ? query.Where(dossiersDossier => dossiersDossier.Deadline != null && dossiersDossier.Deadline < today)
                                : query;

        if (groupExternalIds.Count > 0)
        {
            query = query.Where(dossiersDossier => dossiersDossier.Groups!.Any(group => groupExternalIds.Contains(group.ExternalId)));
        }

        // Only the fields needed for the result are selected, and the search term is applied
        // afterwards in memory.
        var dossierMatches = await query
            .Select(dossier => new
        {
            dossier.Id,
            dossier.Name,
            dossier.CreatedAt,
            dossier.PlannedRemovalDate,
            dossier.Deadline,
            dossier.UserStatusKey
        }).ToListAsync();

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            // The id test matches digits against the search term as given, while the name test is
            // case-insensitive against the trimmed term; "alpha" matches a name such as "Alpha
            // Report".
            var lowerCaseSearchTerm = searchTerm.Trim().ToLowerInvariant();
            dossierMatches = dossierMatches
                .Where(dossier =>
                    dossier.Id.ToString().Contains(searchTerm)
                    || ((dossier.Name ?? string.Empty).ToLowerInvariant()).Contains(lowerCaseSearchTerm))
                .ToList();
        }

        // Status rows are loaded only for dossiers that passed the search, keyed by dossier id for
        // the mapping below.
        var dossierIds = dossierMatches.Select(dossier => dossier.Id).ToHashSet();
        var statusRowsByDossierId = (await GetStatusRowsByDossierIdsAsync(dossierIds))
            .ToDictionary(pair => pair.Key, pair => pair.Value);

        // Dossiers with no entry in the metric map are dropped, so each returned record has a
        // metric.
        return dossierMatches
            .Where(dossier => latestMetricsByDossierId.ContainsKey(dossier.Id))
            .Select(dossier => new DossierThroughputDetails
            {
                DossierNumber = dossier.Id,
                DossierName = dossier.Name,
                CreatedAtUtc = dossier.CreatedAt,
                PlannedRemovalDate = dossier.PlannedRemovalDate,
                Deadline = dossier.Deadline,
                CurrentStatusKey = dossier.UserStatusKey,
                IsRemoved = false,
                StatusRows = statusRowsByDossierId.GetValueOrDefault(dossier.Id) ?? [],
                MetricSnapshot = latestMetricsByDossierId[dossier.Id],
                MetricSnapshots = new[] { latestMetricsByDossierId[dossier.Id] }
            })
            .ToList();
    }

    /// <summary>
    /// Maps stats rows for removed dossiers to throughput records, keeping only rows whose ids
    /// appear in the latest-metric map and that pass the tenant, user, status, deadline and search
    /// filters.
    /// </summary>
    private async Task<IReadOnlyCollection<DossierThroughputDetails>> GetMetricOnlyStatsDossierDetailsAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines,
        DateOnly today,
        DateOnly nearExpiryThreshold,
        IReadOnlyDictionary<int, MetricDossier> latestMetricsByDossierId)
    {
        // An empty map means no candidate ids, so the stats query is not run.
        if (latestMetricsByDossierId.Count == 0)
        {
            return Array.Empty<DossierThroughputDetails>();
        }

        var dossierIds = latestMetricsByDossierId.Keys.ToList();
        // A null user id applies no user filter; otherwise the user must have created or removed
        // the dossier.
        var statsRows = await _dossierDbContext.DossierStats
            .Where(dossier => dossierIds.Contains(dossier.DossierId))
            .Where(dossier => dossier.Tenant.ExternalId == externalTenantId)
            .Where(dossier => externalUserId == null || dossier.CreatedByUser.ExternalId == externalUserId
                || (dossier.RemovedByUser != null && dossier.RemovedByUser.ExternalId == externalUserId))
            .AsNoTracking()
            .ToListAsync();

        if (statusIds is { Count: > 0 })
        {
            // The status filter compares against the key of each dossier's latest status history
            // row, since the stats row has no status of its own.
            var statusKeys = await GetCurrentStatusKeysAsync(statsRows.Select(dossier => dossier.DossierId));
            statsRows = statsRows.Where(dossier => statusKeys.GetValueOrDefault(dossier.DossierId) is Guid statusKey && statusIds.Contains(statusKey)).ToList();
        }

        statsRows = selectedDeadlines.Contains(DeadlineStatus.WithinTerm)
                        ? statsRows.Where(dossier => dossier.Deadline != null && dossier.Deadline > today).ToList()
                        : selectedDeadlines.Contains(DeadlineStatus.NearExpiry)
                            ? statsRows.Where(dossier => dossier.Deadline != null && dossier.Deadline > today && dossier.Deadline <= nearExpiryThreshold).ToList()
                            : selectedDeadlines.Contains(DeadlineStatus.Expired)
                                ? statsRows.Where(dossier => dossier.Deadline != null && dossier.Deadline < today).ToList()
                                : statsRows;

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var lowerCaseSearchTerm = searchTerm.Trim().ToLowerInvariant();
            statsRows = statsRows
                .Where(dossier =>
                    dossier.DossierId.ToString().Contains(searchTerm)
                    || (dossier.Name ?? string.Empty).ToLowerInvariant().Contains(lowerCaseSearchTerm))
                .ToList();
        }

        // The record is built with no status rows, so its current status key is null and its
        // creation time comes only from the stats row.
        return statsRows
            .Select(dossier => MapStatsDossier(dossier, [], latestMetricsByDossierId[dossier.DossierId] is MetricDossier metricRow ? new[] { metricRow } : []))
            .ToList();
    }

    /// <summary>
    /// Loads every stats row for the tenant and user, then filters in memory by status, date,
    /// deadline and search, and attaches each dossier's full metric history.
    /// </summary>
    private async Task<IReadOnlyCollection<DossierThroughputDetails>> GetDeletedDossierStatsDetailsAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines,
        DateOnly? startDate,
        DateOnly? endDate,
        DateOnly today,
        DateOnly nearExpiryThreshold)
    {
        var statsRows = await _dossierDbContext.DossierStats
            .Where(dossier => dossier.Tenant.ExternalId == externalTenantId)
            .Where(dossier => externalUserId == null || dossier.CreatedByUser.ExternalId == externalUserId
                || (dossier.RemovedByUser != null && dossier.RemovedByUser.ExternalId == externalUserId))
            .AsNoTracking()
            .ToListAsync();

        var currentStatusKeys = await GetCurrentStatusKeysAsync(statsRows.Select(dossier => dossier.DossierId));
        // With a date range, a row is dated by its removal time, or its creation time when it was
        // never stamped as removed, and is kept only if that day lies within the inclusive range;
        // a row with neither time is excluded.
        statsRows = statsRows
            .Where(dossier => statusIds is not { Count: > 0 } || (currentStatusKeys.GetValueOrDefault(dossier.DossierId) is Guid statusKey && statusIds.Contains(statusKey)))
            .Where(dossier => !startDate.HasValue && !endDate.HasValue
                || ((dossier.RemovedAtUtc ?? dossier.CreatedAtUtc)?.Date is { } currentDate
                    && (!startDate.HasValue || DateOnly.FromDateTime(currentDate) >= startDate.Value)
                    && (!endDate.HasValue || DateOnly.FromDateTime(currentDate) <= endDate.Value)))
            .ToList();

        statsRows = selectedDeadlines.Contains(DeadlineStatus.WithinTerm)
                        ? statsRows.Where(dossier => dossier.Deadline != null && dossier.Deadline > today).ToList()
                        : selectedDeadlines.Contains(DeadlineStatus.NearExpiry)
                            ? statsRows.Where(dossier => dossier.Deadline != null && dossier.Deadline > today && dossier.Deadline <= nearExpiryThreshold).ToList()
                            : selectedDeadlines.Contains(DeadlineStatus.Expired)
                                ? statsRows.Where(dossier => dossier.Deadline != null && dossier.Deadline < today).ToList()
                                : statsRows;

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var lowerCaseSearchTerm = searchTerm.Trim().ToLowerInvariant();
            statsRows = statsRows
                .Where(dossier =>
                    dossier.DossierId.ToString().Contains(searchTerm)
                    || (dossier.Name ?? string.Empty).ToLowerInvariant().Contains(lowerCaseSearchTerm))
                .ToList();
        }

        // Returning early avoids a metric query with no ids.
        if (statsRows.Count == 0)
        {
            return Array.Empty<DossierThroughputDetails>();
        }

        var dossierIds = statsRows.Select(dossier => dossier.DossierId).ToHashSet();
        // The metric history here is not cut to the date range; callers narrow it with the
        // date-range filter.
        var metricSnapshotsByDossierId = await GetMetricSnapshotsByDossierIdsAsync(dossierIds);

        return statsRows
            .Select(stats => MapStatsDossier(
                stats,
                [],
                metricSnapshotsByDossierId.GetValueOrDefault(stats.DossierId) ?? []))
            .ToList();
    }

    /// <summary>
    /// Status rows and snapshots are sorted ascending, so the first status row's start serves as
    /// the fallback creation time, and the last row and last snapshot are the current ones. The
    /// record is always marked removed and has no planned removal date.
    /// </summary>
    private static DossierThroughputDetails MapStatsDossier(
        DossierStats dossier,
        IReadOnlyCollection<DossierThroughputStatusHistoryRow> statusRows,
        IReadOnlyCollection<MetricDossier> metricSnapshots)
    {
        var orderedStatusRows = statusRows.OrderBy(row => row.Start).ToList();
        var orderedMetricSnapshots = metricSnapshots.OrderBy(metric => metric.Date).ToList();

        return new DossierThroughputDetails
        {
            DossierNumber = dossier.DossierId,
            DossierName = dossier.Name,
            CreatedAtUtc = dossier.CreatedAtUtc ?? orderedStatusRows.FirstOrDefault()?.Start,
            Deadline = dossier.Deadline,
            PlannedRemovalDate = null,
            CurrentStatusKey = orderedStatusRows.LastOrDefault()?.StatusKey,
            IsRemoved = true,
            MetricSnapshot = orderedMetricSnapshots.LastOrDefault(),
            MetricSnapshots = orderedMetricSnapshots,
            StatusRows = orderedStatusRows
        };
    }

    /// <summary>
    /// Returns the record unchanged when it has no snapshots or no range is given; otherwise keeps
    /// snapshots dated inside the inclusive range, sorted ascending, with the latest of them as the
    /// single snapshot.
    /// </summary>
    private static DossierThroughputDetails FilterMetricSnapshotsByDateRange(
        DossierThroughputDetails dossier,
        DateOnly? startDate,
        DateOnly? endDate)
    {
        var metricSnapshots = GetDossierMetricSnapshots(dossier);

        if (metricSnapshots.Count == 0 || (!startDate.HasValue && !endDate.HasValue))
        {
            return dossier;
        }

        var filteredMetricSnapshots = metricSnapshots
            .Where(metric =>
                (!startDate.HasValue || metric.Date >= startDate.Value)
                && (!endDate.HasValue || metric.Date <= endDate.Value))
            .OrderBy(metric => metric.Date)
            .ToList();

        return dossier with
        {
            MetricSnapshot = filteredMetricSnapshots.LastOrDefault(),
            MetricSnapshots = filteredMetricSnapshots
        };
    }

    /// <summary>
    /// A dossier is in range when any status row overlaps the range or any metric snapshot is dated
    /// inside it; with no range every dossier passes.
    /// </summary>
    private static bool IsInDateRange(DossierThroughputDetails dossier, DateOnly? startDate, DateOnly? endDate)
    {
        if (!startDate.HasValue && !endDate.HasValue)
        {
            return true;
        }

        // Rows are compared by calendar day. A row with no end counts as still running, so a row
        // that started before the range and never ended matches any start date, as long as it
        // began on or before the end date.
        var hasMatchingStatusRows = dossier.StatusRows.Any(row =>
        {
            var rowStartDate = DateOnly.FromDateTime(row.Start);
            var rowEndDate = row.End.HasValue
                ? DateOnly.FromDateTime(row.End.Value)
                : rowStartDate;

            var startsBeforeOrInsideEnd = !endDate.HasValue || rowStartDate <= endDate.Value;
            var endsOnOrAfterStart = !startDate.HasValue || !row.End.HasValue || rowEndDate >= startDate.Value;

            return startsBeforeOrInsideEnd && endsOnOrAfterStart;
        });

        var hasMatchingMetricSnapshots = GetDossierMetricSnapshots(dossier)
            .Any(metric =>
                (!startDate.HasValue || metric.Date >= startDate.Value)
                && (!endDate.HasValue || metric.Date <= endDate.Value));

        return hasMatchingStatusRows || hasMatchingMetricSnapshots;
    }

    /// <summary>
    /// Prefers the snapshot list and falls back to the single snapshot, so records carrying only
    /// one latest metric are still checked.
    /// </summary>
    private static IReadOnlyCollection<MetricDossier> GetDossierMetricSnapshots(DossierThroughputDetails dossier)
    {
        if (dossier.MetricSnapshots.Count > 0)
        {
            return dossier.MetricSnapshots;
        }

        return dossier.MetricSnapshot is not null
            ? [dossier.MetricSnapshot]
            : Array.Empty<MetricDossier>();
    }

    private async Task<List<DossierThroughputDetails>> AttachStatusRowsAsync(
        IEnumerable<DossierThroughputDetails> dossiers)
    {
        // The input is materialised once because it is read twice, for the ids and for the
        // mapping.
        var dossierList = dossiers.ToList();
        var statusRowsByDossierId = await GetStatusRowsByDossierIdsAsync(dossierList.Select(dossier => dossier.DossierNumber));

        // Each record is copied with its status rows; dossiers without history get an empty array
        // rather than null.
        return dossierList
            .Select(dossier => dossier with
            {
                StatusRows = statusRowsByDossierId.GetValueOrDefault(dossier.DossierNumber) ?? Array.Empty<DossierThroughputStatusHistoryRow>()
            })
            .ToList();
    }

    private async Task<IReadOnlyDictionary<int, IReadOnlyCollection<DossierThroughputStatusHistoryRow>>> GetStatusRowsByDossierIdsAsync(
        IEnumerable<int> dossierIds)
    {
        // The rows come from the status history, each dossier's rows in ascending start time.
        return await GetStatusHistoryRowsForDossierIdsAsync(dossierIds);
    }

    /// <summary>
    /// The status key of each dossier's latest status history row; dossiers without history are
    /// absent.
    /// </summary>
    private async Task<IReadOnlyDictionary<int, Guid>> GetCurrentStatusKeysAsync(IEnumerable<int> dossierIds)
    {
        var statusRows = await GetStatusRowsByDossierIdsAsync(dossierIds);
        // Dossiers with an empty history are skipped, so taking the last row never fails on an
        // empty list.
        return statusRows
            .Where(pair => pair.Value.Count > 0)
            .ToDictionary(pair => pair.Key, pair => pair.Value.Last().StatusKey);
    }

    private async Task<IReadOnlyDictionary<int, IReadOnlyCollection<MetricDossier>>> GetMetricSnapshotsByDossierIdsAsync(
        IEnumerable<int> dossierIds)
    {
        // Duplicate ids are removed before the query, and an empty list returns an empty map
        // without touching the database.
        var ids = dossierIds.Distinct().ToList();

        if (ids.Count == 0)
        {
            return new Dictionary<int, IReadOnlyCollection<MetricDossier>>();
        }

        // Snapshots are sorted ascending by date, so each group's list ends with its latest
        // snapshot, which callers take with LastOrDefault. Dossiers without metrics are absent
        // from the map.
        var metrics = await _dossierDbContext.MetricsDossier
            .Where(metric => ids.Contains(metric.DossierId))
            .OrderBy(metric => metric.Date)
            .AsNoTracking()
            .ToListAsync();

        return metrics
            .GroupBy(metric => metric.DossierId)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyCollection<MetricDossier>)group.ToList());
    }
}
