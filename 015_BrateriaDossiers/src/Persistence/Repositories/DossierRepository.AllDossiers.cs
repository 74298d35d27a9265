/*
 * Builds a filtered, paged list of dossier throughput details for one tenant. A base EF Core query
 * narrows dossiers by tenant, removal flag, user or group access, search term, status keys,
 * deadline buckets and a date window that overlaps status history or metric dates. Status rows are
 * attached to the projected rows. Deleted-dossier rows and metric-only rows from other repository
 * methods are appended when requested. The merged list is then sorted and paged in memory, so the
 * returned total counts every merged row, not just the page.
 */
using System.Data.Common;
using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Persistence.Extensions;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;

namespace Brateria.Dossiers.Persistence.Repositories
{
    internal sealed partial class DossierRepository : IDossierRepository
    {
        public async Task<(IReadOnlyCollection<DossierThroughputDetails> items, int totalCount)> GetAllDossiersAsync(
            Guid externalTenantId,
            Guid? externalUserId,
            IReadOnlyCollection<Guid>? groupExternalIds,
            string? searchTerm,
            List<Guid>? statusIds,
            List<DeadlineStatus>? selectedDeadlines,
            DateOnly? startDate,
            DateOnly? endDate,
            bool includeRemovedDossiers,
            int? pageSize,
            int? pageNumber,
            CancellationToken cancellationToken = default)
        {
            // The query contracts leave the deadlines null when none is chosen; the removed and
            // metric-only lookups read the list as given.
            selectedDeadlines ??= [];
            // The local date anchors the deadline buckets. With today on the 10th, the near-expiry
            // threshold falls on the 24th.
            var today = DateOnly.FromDateTime(DateTime.Today);
            var nearExpiryThreshold = today.AddDays(14);
            // The start date becomes midnight and is only marked UTC, not converted, so it can be
            // compared with the UTC history columns.
            DateTime? startDateTime = startDate.HasValue 
                ? DateTime.SpecifyKind(startDate.Value.ToDateTime(TimeOnly.MinValue), DateTimeKind.Utc) 
                : null;
            // TimeOnly.MaxValue puts the end at the last tick of the day, so history rows starting
            // anywhere on the end date still fall inside the window.
            DateTime? endDateTime = endDate.HasValue 
                ? DateTime.SpecifyKind(endDate.Value.ToDateTime(TimeOnly.MaxValue), DateTimeKind.Utc) 
                : null;

            IQueryable<Dossier> query = _dossierDbContext.Dossiers
                .Where(d => d.Tenant.ExternalId == externalTenantId);

            if (!includeRemovedDossiers)
                query = query.Where(d => !d.IsRemoved);

            if (externalUserId.HasValue)
            {
                // A dossier qualifies if the user created it, is assigned to it, or it belongs to
                // any of the given groups.
                query = query.Where(d => 
                    d.CreatedByUser.ExternalId == externalUserId.Value ||
                    d.AssignedUsers.Any(u => u.ExternalId == externalUserId.Value) ||
                    d.Groups.Any(g => groupExternalIds.Contains(g.ExternalId)));
            }

            if (!string.IsNullOrWhiteSpace(searchTerm))
            {
                // A numeric term also matches the dossier id, so "42" finds dossier 42 as well as
                // names containing "42". When ParseDate yields a value, the deadline and creation
                // date are compared with it.
                var isNumeric = int.TryParse(searchTerm, out var dossierId);
                var dateTime = ParseDate(searchTerm);
                var dateOnly = dateTime is not null ? DateOnly.FromDateTime(dateTime.Value) : (DateOnly?)null;

                query = query.Where(d =>
                    EF.Functions.Like(d.Name, $"%{searchTerm}%") ||
                    d.Deadline == dateOnly ||
                    d.CreatedAt.Date == dateTime ||
                    (isNumeric && d.Id == dossierId));
            }

            if (statusIds?.Count > 0)
            {
                query = query.Where(d => statusIds.Contains(d.UserStatusKey));
            }

            // A dossier lands in at most one bucket and is kept if that bucket was selected. With
            // today on the 10th, deadlines before the 10th are Expired, the 10th through the 24th
            // are NearExpiry, and later ones are WithinTerm.
            if (selectedDeadlines?.Count > 0)
            {
                query = query.Where(d =>
                    // Overdue
                    (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
                    // Near Expiry
                    (d.Deadline >= today &&
                     d.Deadline <= nearExpiryThreshold &&
                     selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
                    // On Track
                    (d.Deadline > nearExpiryThreshold &&
                     selectedDeadlines.Contains(DeadlineStatus.WithinTerm))
                    );
            }

            if (startDateTime.HasValue || endDateTime.HasValue)
            {
                // A status period counts when it starts by the window end and is still open or
                // ends on or after the window start. A metric counts when its date lies inside the
                // window.
                query = query.Where(d =>
                    _dossierDbContext.DossierStatusHistory.Any(history =>
                        history.DossierId == d.Id &&
                        (!endDateTime.HasValue || history.StartDateUtc <= endDateTime.Value) &&
                        (!startDateTime.HasValue || !history.EndDateUtc.HasValue || history.EndDateUtc.Value >= startDateTime.Value)) ||
                    _dossierDbContext.MetricsDossier.Any(metric =>
                        metric.DossierId == d.Id &&
                        (!startDate.HasValue || metric.Date >= startDate.Value) &&
                        (!endDate.HasValue || metric.Date <= endDate.Value)));
            }

            // The snapshot and status collections start empty so every projected row has the same
            // shape. Status rows are filled in by the next step.
            var dossiers = await query
                .OrderByDescending(d => d.Id)
                .Select(d => new DossierThroughputDetails
                {
                    DossierNumber = d.Id,
                    DossierName = d.Name,
                    CreatedAtUtc = d.CreatedAt,
                    Deadline = d.Deadline,
                    PlannedRemovalDate = d.PlannedRemovalDate,
                    CurrentStatusKey = d.UserStatusKey,
                    IsRemoved = d.IsRemoved,
                    MetricSnapshot = null,
                    MetricSnapshots = Array.Empty<MetricDossier>(),
                    StatusRows = Array.Empty<DossierThroughputStatusHistoryRow>()
                })
                .AsNoTracking()
                .ToListAsync();

            // The attach step returns the list, so its result replaces the projected list.
            dossiers = await AttachStatusRowsAsync(dossiers);

            // Rows from the deleted-dossier lookup are only added when removed dossiers were
            // requested.
            if (includeRemovedDossiers)
            {
                var deletedDossiers = await GetDeletedDossierStatsDetailsAsync(
                    externalTenantId,
                    externalUserId,
                    searchTerm,
                    statusIds,
                    selectedDeadlines,
                    startDate,
                    endDate,
                    today,
                    nearExpiryThreshold);

                dossiers.AddRange(deletedDossiers);
            }

            if (startDate.HasValue || endDate.HasValue)
            {
                // Receives the numbers already collected, alongside the same filters.
                var metricOnlyDossiers = await GetMetricOnlyDossierDetailsAsync(
                    externalTenantId,
                    externalUserId,
                    groupExternalIds,
                    searchTerm,
                    statusIds,
                    selectedDeadlines,
                    startDate,
                    endDate,
                    includeRemovedDossiers,
                    today,
                    nearExpiryThreshold,
                    existingDossierNumbers: dossiers.Select(dossier => dossier.DossierNumber).ToHashSet());

                dossiers.AddRange(metricOnlyDossiers);
            }

            // The appended rows break the database ordering, so the merged list is sorted again
            // before paging.
            var orderedDossiers = dossiers.OrderByDescending(dossier => dossier.DossierNumber).ToList();
            var totalCount = orderedDossiers.Count;

            // A missing, zero or negative page size falls back to 10.
            var take = pageSize.GetValueOrDefault(10);
            if (take <= 0) take = 10;

            // Page numbers are zero-based. Page 0 skips nothing, while page 2 with size 10 skips
            // 20 rows. Negative pages clamp to the first page.
            var skip = Math.Max(0, pageNumber.GetValueOrDefault() * take);

            return (
                orderedDossiers.Skip(skip).Take(take).ToList(),
                totalCount
            );
        }
    }
}
