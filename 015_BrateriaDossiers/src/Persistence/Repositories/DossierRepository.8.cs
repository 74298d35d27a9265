/*
 * Returns throughput rows for the dossiers of one tenant that have an entry in the latest-metrics
 * map, narrowed by user visibility, search term, status and deadline band. Filters are stacked on
 * one query, which is projected to DossierThroughputDetails and read without tracking. The rows
 * then pass through AttachStatusRowsAsync. Finally each row is rebuilt with the FirstSeenAt time
 * of its metric. The metrics map both limits which dossiers are loaded and supplies that time.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    public async Task<IReadOnlyCollection<DossierThroughputDetails>> GetDossierThroughputAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        IReadOnlyCollection<Guid>? groupExternalIds,
        string searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines,
        DateOnly nearExpiryThreshold,
        DateOnly today,
        IReadOnlyDictionary<int, MetricDossier> latestMetricsByDossierId,
        bool includeRemovedDossiers = false)
    {
        // With no metrics no dossier can qualify, so the database is not queried at all.
        if (latestMetricsByDossierId.Count == 0)
        {
            return Array.Empty<DossierThroughputDetails>();
        }

        // The keys are copied to a list so the Contains below filters the query by dossier id.
        var metricDossierIds = latestMetricsByDossierId.Keys.ToList();

        IQueryable<Dossier> queryable = _dossierDbContext.Dossiers
            .Where(d => metricDossierIds.Contains(d.Id))
            .Where(d => d.Tenant.ExternalId == externalTenantId);

        if (!includeRemovedDossiers)
        {
            queryable = queryable.Where(d => !d.IsRemoved);
        }

        if (externalUserId.HasValue)
        {
            // A user sees dossiers they created, dossiers they are assigned to, or dossiers in one
            // of the given groups; callers passing a user id must also pass groupExternalIds.
            queryable = queryable.Where(d => d.CreatedByUser.ExternalId == externalUserId.Value
                || d.AssignedUsers.Any(u => u.ExternalId == externalUserId.Value)
                || d.Groups.Any(g => groupExternalIds!.Contains(g.ExternalId)));
        }

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var isNumeric = int.TryParse(searchTerm, out var dossierId);
            var dateTime = ParseDate(searchTerm);
            DateOnly? dateOnly = dateTime.HasValue ? DateOnly.FromDateTime(dateTime.Value) : null;
            // One term is tried as a name substring, a deadline date, a creation date and a
            // dossier id at once; for example "42" matches names containing 42 and also dossier
            // 42.
            queryable = queryable.Where(d => EF.Functions.Like(d.Name, string.Format("%{0}%", searchTerm)) || d.Deadline == dateOnly || d.CreatedAt.Date == dateTime || (isNumeric && d.Id == dossierId));
        }

        if (statusIds?.Count > 0)
        {
            queryable = queryable.Where(d => statusIds.Contains(d.UserStatusKey));
        }

        if (selectedDeadlines?.Count > 0)
        {
            // The bands are: before today is Expired, today through nearExpiryThreshold inclusive
            // is NearExpiry, and later is InDue. With today the 10th and a threshold of the 15th,
            // a deadline on the 15th is NearExpiry and one on the 16th is InDue.
            queryable = queryable.Where(d =>
                (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired))
                || (d.Deadline >= today && d.Deadline <= nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.NearExpiry))
                || (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.InDue)));
        }

        var dossierThroughputDetails = await (from d in queryable
                                              select new DossierThroughputDetails
                                              {
                                                  DossierNumber = d.Id,
                                                  DossierName = d.Name,
                                                  CreatedAtUtc = d.CreatedAt,
                                                  Deadline = d.Deadline,
                                                  PlannedRemovalDate = d.PlannedRemovalDate,
                                                  CurrentStatusKey = d.UserStatusKey,
                                                  IsRemoved = d.IsRemoved
                                              }).AsNoTracking().ToListAsync();

        dossierThroughputDetails = await AttachStatusRowsAsync(dossierThroughputDetails);

        // A row with no metric entry is returned unchanged; any other row is replaced by a copy
        // that carries the metric's FirstSeenAt.
        return dossierThroughputDetails.Select(delegate (DossierThroughputDetails x)
                       {
                           DateTime time;
                           if (!latestMetricsByDossierId.TryGetValue(x.DossierNumber, out var value))
                           {
                               return x;
                           }

                           time = value.FirstSeenAt;
                           return new DossierThroughputDetails(x.DossierNumber, x.DossierName, x.CreatedAtUtc, x.Deadline, x.PlannedRemovalDate, x.CurrentStatusKey, x.IsRemoved, time, x.CurrentStatusName, x.CurrentStatusSections);
                       }).ToList();
    }
}
