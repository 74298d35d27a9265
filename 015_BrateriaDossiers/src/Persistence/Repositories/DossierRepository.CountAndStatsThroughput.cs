/*
 * Two dossier operations live here. One raises a dossier's counter with raw SQL and returns the
 * new value. The other starts from dossiers that have a latest metric and filters them in the
 * database by tenant, user, search term and deadline range. It then loads status history for the
 * rows that remain, maps each row to throughput details using the metrics and that history, and
 * filters by current status in memory.
 */
using Npgsql;
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using System.Linq.Expressions;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    /// <summary>
    /// Throws when no row has the given id, so a missing dossier is never reported as a count.
    /// </summary>
    public async Task<int> UpdateDossierCountAsync(
        int dossierId)
    {
        // The RETURNING clause returns the incremented row in the same statement, so a concurrent
        // increment cannot slip between the write and the read.
        string sql = @"
            UPDATE ""Dossiers"".""Dossier""
            SET ""Count"" = ""Count"" + 1
            WHERE ""Id"" = @dossierId
            RETURNING *;";

        List<Domain.Entities.Dossier> results = await _dossierDbContext.Dossiers
            .FromSqlRaw(sql, new NpgsqlParameter("@dossierId", dossierId))
            .ToListAsync();

        Domain.Entities.Dossier updatedDossier = results.FirstOrDefault()
            ?? throw new InvalidOperationException($"Count for dossier with ID {dossierId} was not found.");

        return updatedDossier.Count;
    }

    public async Task<IReadOnlyCollection<DossierThroughputDetails>> GetDossierThroughputDetailsAsync(
        Guid externalTenantId,
        Guid? externalUserId,
        string? searchTerm,
        DateOnly today,
        List<DeadlineStatus>? selectedDeadlines,
        DateOnly nearExpiryThreshold,
        IReadOnlyDictionary<int, MetricDossier> latestMetricsByDossierId,
        List<Guid>? statusIds)
    {
        // With no metrics no dossier can qualify, so the database is not queried at all.
        if (latestMetricsByDossierId.Count == 0)
        {
            return Array.Empty<DossierThroughputDetails>();
        }

        // These keys are the candidate set, so only dossiers that have a latest metric can be
        // returned.
        List<int> metricDossierIds = latestMetricsByDossierId.Keys.ToList();

        IQueryable<DossierStats> dossierQuery = _dossierDbContext.DossierStats
            .Where(d => metricDossierIds.Contains(d.DossierId))
            .Where(d => d.Tenant.ExternalId == externalTenantId);

        if (externalUserId.HasValue)
        {
            // A user matches as the creator or as the remover. The null check keeps dossiers that
            // have no remover out of the remover comparison.
            dossierQuery = dossierQuery
                .Where(d => d.CreatedByUser.ExternalId == externalUserId.Value ||
                    (d.RemovedByUser != null && d.RemovedByUser.ExternalId == externalUserId.Value));
        }

        // One term is tried three ways, joined by OR: a substring of the name, the exact deadline
        // when ParseDate yields a date, and the dossier id when it parses as an integer. For
        // example, "42" matches names containing 42 and also dossier 42.
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            bool isNumeric = int.TryParse(searchTerm, out int dossierId);

            DateTime? date = ParseDate(searchTerm);
            DateOnly? dateOnly = date != null ? DateOnly.FromDateTime(date.Value) : null;

            dossierQuery = dossierQuery.Where(d =>
                 EF.Functions.Like(d.Name, $"%{searchTerm}%") ||
                 (dateOnly != null && d.Deadline == dateOnly) ||
                 (isNumeric && d.DossierId == dossierId));
        }

        if (selectedDeadlines?.Count > 0)
        {
            // Each selected status adds its own range. Deadlines before today are Expired, today
            // through the threshold inclusive are NearExpiry, and later ones are WithinTerm. Files with
            // no deadline never match.
            dossierQuery = dossierQuery.Where(d =>
                d.Deadline.HasValue &&
                ((d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
                 (d.Deadline >= today && d.Deadline <= nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
                 (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.WithinTerm))));
        }

        List<DossierStats> dossierRows = await dossierQuery
            .AsNoTracking()
            .ToListAsync();

        // History is fetched only for rows that passed the filters, keyed by dossier id.
        IReadOnlyDictionary<int, IReadOnlyCollection<DossierThroughputStatusHistoryRow>> statusRowsByDossierId =
            await GetStatusRowsByDossierIdsAsync(dossierRows.Select(dossier => dossier.DossierId));

        List<DossierThroughputDetails> rows = dossierRows
            .Select(dossier => dossier.ToThroughputDetails(
                latestMetricsByDossierId,
                statusRowsByDossierId))
            .Where(details =>
                statusIds == null ||
                (details.CurrentStatusKey != null &&
                 statusIds.Contains(details.CurrentStatusKey.Value)))
            .ToList();

        return rows;
    }
}
