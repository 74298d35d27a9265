/*
 * Counts or pages a tenant's non-removed dossiers, narrowed by free-text search, user status keys
 * and deadline buckets. Both methods build the same filter chain, so the count and the paged list
 * agree for the same arguments. A search term matches when the name contains it, when it parses as
 * a date equal to the deadline or the creation day, or when it parses as an integer equal to the
 * dossier id. The paged method then sorts, slices and projects document counts in one query, turns
 * the counts into a progress percentage and attaches status history.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Domain.Models;

namespace Brateria.Dossiers.Persistence.Repositories;

internal sealed partial class DossierRepository: IDossierRepository {
  public async Task<int> GetTotalDossierCountAsync(Guid externalTenantId, string? searchTerm,
    List<Guid>? statusIds, List<DeadlineStatus>? selectedDeadlines) {
    // The buckets use the server's local date; for example, if today is day 10, NearExpiry covers
    // days 10 through 24 inclusive.
    var today = DateOnly.FromDateTime(DateTime.Today);
    var nearExpiryThreshold = today.AddDays(14);

    IQueryable<Dossier> query = _dossierDbContext
      .Dossiers
      .Where(d => !d.IsRemoved)
      .Where(d => d.Tenant.ExternalId == externalTenantId);

    if (!string.IsNullOrWhiteSpace(searchTerm)) {
      // If the term is not an integer, isNumeric is false and the id clause never matches,
      // whatever dossierId holds.
      var isNumeric = int.TryParse(searchTerm, out var dossierId);
      var dateTime = ParseDate(searchTerm);
      DateOnly? dateOnly = dateTime == null ? null : DateOnly.FromDateTime((DateTime)dateTime);
      // The four alternatives are OR-ed, so a term like a number can match by name text and by id
      // at once.
      query = query.Where(d => EF.Functions.Like(d.Name, $"%{searchTerm}%")
                               || d.Deadline == dateOnly
                               || d.CreatedAt.Date == dateTime
                               || (isNumeric && d.Id == dossierId));
    }

    if (statusIds != null && statusIds.Count > 0) {
      // A null or empty status list applies no status filter at all.
      query = query.Where(d => statusIds.Contains(d.UserStatusKey));
    }

    if (selectedDeadlines != null && selectedDeadlines.Count > 0) {
      // The buckets do not overlap. Expired is before today, NearExpiry runs from today through
      // today plus 14 days inclusive, and WithinTerm is later than that. A dossier with a null deadline
      // matches none of them.
      query = query.Where(d =>
        (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
        (d.Deadline >= today && d.Deadline <= nearExpiryThreshold &&
         selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
        (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.WithinTerm)));
    }

    // The count is executed by the database and no entities are loaded.
    return await query.CountAsync();
  }


  public async Task<IReadOnlyCollection<Dossier>> GetDossiersAsync(Guid externalTenantId,
    string? searchTerm, List<Guid>? statusIds, List<DeadlineStatus>? selectedDeadlines,
    int? pageNumber, int? pageSize) {
    var today = DateOnly.FromDateTime(DateTime.Today);
    var nearExpiryThreshold = today.AddDays(14);

    // Tenant and CreatedByUser are included so the returned untracked dossiers carry them.
    IQueryable<Dossier> query = _dossierDbContext
      .Dossiers
      .Where(d => !d.IsRemoved)
      .Include(d => d.Tenant)
      .Where(d => d.Tenant.ExternalId == externalTenantId)
      .Include(d => d.CreatedByUser);

    if (!string.IsNullOrWhiteSpace(searchTerm)) {
      DateOnly? dateOnly = null;
      var dateTime = ParseDate(searchTerm);
      if (dateTime != null) {
        dateOnly = DateOnly.FromDateTime((DateTime)dateTime);
      }

      var isNumeric = int.TryParse(searchTerm, out var dossierId);

      query = query.Where(d => EF.Functions.Like(d.Name, $"%{searchTerm}%")
                               || d.Deadline == dateOnly
                               || d.CreatedAt.Date == dateTime
                               || (isNumeric && d.Id == dossierId)
      );
    }

    if (statusIds != null && statusIds.Count > 0) {
      query = query.Where(d => statusIds.Contains(d.UserStatusKey));
    }

    if (selectedDeadlines != null && selectedDeadlines.Count > 0) {
      query = query.Where(d =>
        (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
        (d.Deadline >= today && d.Deadline <= nearExpiryThreshold &&
         selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
        (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.WithinTerm)));
    }

    // Sorting before Skip and Take keeps pages stable, with the highest id first.
    query = query.OrderByDescending(d => d.Id);

    if (pageNumber.HasValue && pageSize.HasValue) {
      // pageNumber is zero-based: page 2 with size 20 skips 40 rows. If either value is missing,
      // every matching dossier is returned.
      var skip = Math.Max(0, pageNumber.Value * pageSize.Value);
      query = query
        .Skip(skip)
        .Take(pageSize.Value);
    }

    // TotalCount skips zip file types and deleted or removed documents; AnonymizedCount further
    // requires no error or process state and an Anonymized or Locked state.
    var dossierResults = await query.AsNoTracking().Select(d => new {
      Dossier = d,
      TotalCount = d.Documents.Count(doc =>
        !FileExtensionConstants.ZipFileTypes.Contains(doc.OriginalFileExtension) && !doc.IsDeleted &&
        doc.IsRemoved != true),
      AnonymizedCount = d.Documents.Count(doc =>
        !FileExtensionConstants.ZipFileTypes.Contains(doc.OriginalFileExtension) && !doc.IsDeleted &&
        doc.IsRemoved != true && doc.ErrorState == null && doc.ProcessState == null &&
        (doc.State == DocumentState.Anonymized || doc.State == DocumentState.Locked)),
      HasDocs = d.Documents.Any(doc => !doc.IsRemoved)
    }).ToListAsync();

    var dossiers = dossierResults
      .Select(x => {
        // For example, 2 of 3 documents gives 66.67; a dossier without counted documents gets 0,
        // avoiding division by zero.
        x.Dossier.ProgressPercentage = x.TotalCount == 0
          ? 0
          : Math.Round((double)x.AnonymizedCount / x.TotalCount * 100, 2);
        return x.Dossier;
      })
      .ToList();

    // Status history is attached after paging, so it is loaded only for the returned dossiers;
    // the dossiers are untracked, so it is loaded untracked as well.
    await PopulateStatusHistoryAsync(dossiers, asNoTracking: true);

    return dossiers;

  }

}
