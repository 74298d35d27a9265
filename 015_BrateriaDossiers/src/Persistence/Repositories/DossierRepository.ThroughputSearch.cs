using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository : IDossierRepository
{
    /// <summary>
    /// The tenant's dossier whose number is the search term, when the term is a whole number;
    /// otherwise, or when no such dossier exists, nothing. Status rows and metric snapshots are
    /// left empty for the caller to attach.
    /// </summary>
    private static async Task<IReadOnlyCollection<DossierThroughputDetails>> GetDossierDetailsByExactNumberAsync(
        IQueryable<Dossier> dossiers,
        Guid externalTenantId,
        string? searchTerm)
    {
        if (!int.TryParse(searchTerm?.Trim(), out var dossierNumber))
        {
            return Array.Empty<DossierThroughputDetails>();
        }

        return await SelectThroughputDetails(dossiers
                .Where(d => d.Tenant.ExternalId == externalTenantId && d.Id == dossierNumber))
            .ToListAsync();
    }

    /// <summary>
    /// The tenant's dossiers whose case id, name or applicant name contains the search term,
    /// ignoring case (all of them for a blank term), with one of the given statuses when any are
    /// given, and created on or before the end date when one is given: a dossier created later
    /// cannot have been active in the range. Status rows and metric snapshots are left empty for
    /// the caller to attach.
    /// </summary>
    private static async Task<IReadOnlyCollection<DossierThroughputDetails>> GetDossierDetailsByFullTextQueryAsync(
        IQueryable<Dossier> dossiers,
        Guid externalTenantId,
        List<Guid>? statusIds,
        DateOnly? startDate,
        DateOnly? endDate,
        string? searchTerm)
    {
        var query = dossiers.Where(d => d.Tenant.ExternalId == externalTenantId);

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var pattern = $"%{searchTerm.Trim().ToLower()}%";
            query = query.Where(d =>
                (d.CaseId != null && EF.Functions.Like(d.CaseId.ToLower(), pattern)) ||
                EF.Functions.Like(d.Name.ToLower(), pattern) ||
                (d.ApplicantName != null && EF.Functions.Like(d.ApplicantName.ToLower(), pattern)));
        }

        if (statusIds is { Count: > 0 })
        {
            query = query.Where(d => statusIds.Contains(d.UserStatusKey));
        }

        if (endDate.HasValue)
        {
            // Creation times are stored in UTC, so the end of the range is taken in UTC as well.
            var endOfRange = DateTime.SpecifyKind(endDate.Value.ToDateTime(TimeOnly.MaxValue), DateTimeKind.Utc);
            query = query.Where(d => d.CreatedAt <= endOfRange);
        }

        return await SelectThroughputDetails(query).ToListAsync();
    }

    private static IQueryable<DossierThroughputDetails> SelectThroughputDetails(IQueryable<Dossier> dossiers)
    {
        return dossiers.Select(d => new DossierThroughputDetails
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
        });
    }
}
