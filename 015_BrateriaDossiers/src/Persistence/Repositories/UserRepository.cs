/*
 * Reads and writes users and the dossiers they can see, all through one injected dossiers database
 * context. A user is found by the tenant's external id plus the user's external id. A dossier is
 * visible to a user when it belongs to that tenant, is not removed, and was created by or assigned
 * to that user. The two list methods page these dossiers newest id first and then attach status
 * history through a shared private helper. The filtered variant also applies search, status and
 * deadline filters and computes a progress percentage, and CountUserFilteredDossiers repeats those
 * filters to give the unpaged total.
 */
using System.Security;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Persistence.Context;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Constants;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class UserRepository : IUserRepository
{
    /// <summary>
    /// Shared by every method; since each write calls SaveChangesAsync on it, any other pending
    /// changes tracked by the same context are saved at that moment too.
    /// </summary>
    private readonly IDossiersDbContext _context;

    public UserRepository(IDossiersDbContext context)
    {
        _context = context;
    }

    public async Task<int> CreateUserAsync(User user)
    {
        _context.Users.Add(user);

        await _context.SaveChangesAsync();

        // The generated key is read only after saving, because EF Core fills it in during
        // SaveChangesAsync.
        return user.Id;
    }
    /// <summary>
    /// An unknown dossier id is ignored silently rather than reported.
    /// </summary>
    public async Task RemoveAllAssignedUsers(int dossierId)
    {
        var dossier = await _context.Dossiers
            .Where(d => dossierId == d.Id)
            .Include(d => d.AssignedUsers)
            .FirstOrDefaultAsync();
        if (dossier ==null)
            return;

        dossier.AssignedUsers = new List<User>();
        _context.Dossiers.Update(dossier);
        await _context.SaveChangesAsync();
    }

    public async Task<User?> GetUserIncludingDossiers(
        Guid externalTenantId,
        Guid externalUserId,
        int? pageNumber = 0,
        int? pageSize = int.MaxValue)
    {
        var user = await _context.Users
            .Include(u => u.Tenant)
            .FirstOrDefaultAsync(u => u.Tenant.ExternalId == externalTenantId && u.ExternalId == externalUserId);

        if (user == null) return null;

        // Despite the names, skip holds the page size and take the number of rows passed over;
        // with a zero-based page 2 of size 20, take is 40, so rows 41 to 60 come back.
        var skip = pageSize ?? int.MaxValue;
        var take = Math.Max(0, (pageNumber ?? 0) * skip);

        var dossiers = _context.Dossiers
            .Include(d => d.AssignedUsers)
            .Include(d => d.CreatedByUser)
            .Include(d => d.Tenant)
            .Where(d => d.Tenant.ExternalId == externalTenantId &&
                   !d.IsRemoved &&
            (d.CreatedByUser.ExternalId == externalUserId || d.AssignedUsers.Any(a => a.ExternalId == externalUserId)))
            .OrderByDescending(d => d.Id);

        user.UnifiedDossiers = await dossiers.Skip(take).Take(pageSize ?? 10).ToListAsync();
        // The dossiers here are tracked, so the history is loaded tracked as well.
        await PopulateStatusHistoryAsync(user.UnifiedDossiers);

        return user;
    }

    public async Task<User?> GetUserIncludingFilteredDossiers(
        Guid externalTenantId,
        Guid externalUserId,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines,
        int? pageNumber = 0,
        int? pageSize = int.MaxValue)
    {
        // Today comes from the local clock, and the near-expiry window ends 14 days later,
        // inclusive.
        var today = DateOnly.FromDateTime(DateTime.Today);
        var nearExpiryThreshold = today.AddDays(14);
        var skip = pageSize ?? int.MaxValue;
        var take = Math.Max(0, (pageNumber ?? 0) * skip);

        var user = await _context.Users
            .Include(u => u.Tenant)
            .FirstOrDefaultAsync(u =>
                u.Tenant.ExternalId == externalTenantId &&
                u.ExternalId == externalUserId);

        if (user == null) return null;

        var dossiers = _context.Dossiers
            .Include(d => d.AssignedUsers)
            .Include(d => d.CreatedByUser)
            .Include(d => d.Tenant)
            .Where(d =>
                d.Tenant.ExternalId == externalTenantId &&
                !d.IsRemoved &&
                (d.CreatedByUser.ExternalId == externalUserId ||
                 d.AssignedUsers.Any(u => u.ExternalId == externalUserId)));

        // A search term matches a dossier by name substring, by deadline or creation date when it
        // parses as a date, or by exact id when it parses as an integer.
        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var isNumeric = int.TryParse(searchTerm, out var dossierId);
            var parsedDate = ParseDate(searchTerm);
            var dateOnly = parsedDate.HasValue ? DateOnly.FromDateTime(parsedDate.Value) : (DateOnly?)null;

            dossiers = dossiers.Where(d =>
                EF.Functions.Like(d.Name, $"%{searchTerm}%") ||
                d.Deadline == dateOnly ||
                d.CreatedAt.Date == parsedDate ||
                (isNumeric && d.Id == dossierId));
        }

        // Null or empty status lists apply no filter; otherwise the dossier's UserStatusKey must
        // be one of them.
        if (statusIds?.Count > 0)
        {
            dossiers = dossiers.Where(d => statusIds.Contains(d.UserStatusKey));
        }

        // A null or empty deadline list applies no filter.
        if (selectedDeadlines?.Count > 0)
        {
            // Buckets for today = 1st: a deadline before the 1st is Expired, 1st to 15th inclusive
            // is NearExpiry, and after the 15th is WithinTerm. A dossier with no deadline falls in
            // none of these.
            dossiers = dossiers.Where(d =>
                (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
                (d.Deadline >= today && d.Deadline <= nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
                (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.WithinTerm))
            );
        }

        // The document counts are computed in the database, so documents are never loaded;
        // zip-type files, deleted and removed documents are left out of both counts.
        var dossiersList = await dossiers
            .OrderByDescending(d => d.Id)
            .Select(d => new
            {
                Dossier = d,
                TotalCount = d.Documents.Count(doc => !FileExtensionConstants.ZipFileTypes.Contains(doc.OriginalFileExtension) && !doc.IsDeleted && doc.IsRemoved != true),
                AnonymizedCount = d.Documents.Count(doc => !FileExtensionConstants.ZipFileTypes.Contains(doc.OriginalFileExtension) && !doc.IsDeleted && doc.IsRemoved != true  && doc.ErrorState == null && doc.ProcessState == null &&
                    (doc.State == DocumentState.Anonymized || doc.State == DocumentState.Locked)),
                HasDocs = d.Documents.Any(doc => !doc.IsRemoved)
            })
            .AsNoTracking()
            .Skip(take)
            .Take(skip)
            .ToListAsync();

        List<Dossier> dossiersResult = dossiersList
        .Select(x =>
        {
            // For example, 3 anonymized or locked documents out of 7 give 42.86; a dossier with no
            // counted documents gets 0 instead of a division by zero.
            x.Dossier.ProgressPercentage = x.TotalCount == 0
                ? 0
                : Math.Round((double)x.AnonymizedCount / x.TotalCount * 100, 2);
            return x.Dossier;
        })
        .ToList();

        user.UnifiedDossiers = dossiersResult;

        // The dossiers were read untracked, so their history is read untracked too.
        await PopulateStatusHistoryAsync(user.UnifiedDossiers, asNoTracking: true);

        return user;
    }

    private async Task PopulateStatusHistoryAsync(IEnumerable<Dossier> dossiers, bool asNoTracking = false)
    {
        // Only the first instance of each dossier id gets its history assigned, so the database
        // query carries each id once.
        var dossierList = dossiers
            .GroupBy(dossier => dossier.Id)
            .Select(group => group.First())
            .ToList();
        // No query is sent when there are no dossiers.
        if (dossierList.Count == 0)
        {
            return;
        }

        var dossierIds = dossierList.Select(dossier => dossier.Id).ToList();

        var statusHistoryQuery = _context.DossierStatusHistory
            .Where(history => dossierIds.Contains(history.DossierId))
            .OrderBy(history => history.StartDateUtc);

        var statusHistory = asNoTracking
            ? await statusHistoryQuery.AsNoTracking().ToListAsync()
            : await statusHistoryQuery.ToListAsync();

        var statusHistoryLookup = statusHistory
            .GroupBy(history => history.DossierId)
            .ToDictionary(group => group.Key, group => (ICollection<DossierStatusHistory>)group.ToList());

        foreach (var dossier in dossierList)
        {
            // A dossier without history gets an empty list, never null.
            dossier.StatusHistory = statusHistoryLookup.TryGetValue(dossier.Id, out var statuses)
                ? statuses
                : new List<DossierStatusHistory>();
        }

    }

    /// <summary>
    /// Returns null when the text does not parse; parsing follows the current culture's date
    /// formats.
    /// </summary>
    private static DateTime? ParseDate(string? maybeDate)
    {
        // The date is compared with creation times stored in UTC, so it is taken as a UTC date.
        if (DateTime.TryParse(maybeDate, out var val))
            return DateTime.SpecifyKind(val, DateTimeKind.Utc);

        return null;
    }

    /// <summary>
    /// The user's Tenant is loaded with the user.
    /// </summary>
    public async Task<User?> GetUserByExternalUserIdAsync(Guid externalTenantId, Guid externalUserId)
    {
        return await _context.Users
            .Include(u => u.Tenant)
            .FirstOrDefaultAsync(u => u.Tenant.ExternalId == externalTenantId && u.ExternalId == externalUserId);
    }

    /// <summary>
    /// Matches on the user's external id alone, across all tenants, returning the first match
    /// without its Tenant.
    /// </summary>
    public async Task<User?> GetUserByExternalIdAsync(Guid userId)
    {
        return await _context.Users
            .FirstOrDefaultAsync(u => u.ExternalId == userId);
    }

    /// <summary>
    /// An empty id list returns an empty list; a repeated id still yields its user once.
    /// </summary>
    public async Task<List<User>> GetUsersByExternalUserIdsAsync(Guid externalTenantId, IEnumerable<Guid> externalUserIds)
    {
        return await _context.Users
            .Include(u => u.Tenant)
            .Where(u => u.Tenant.ExternalId == externalTenantId && externalUserIds.Contains(u.ExternalId))
            .ToListAsync();
    }

    /// <summary>
    /// Applies the same visibility, search, status and deadline filters as
    /// GetUserIncludingFilteredDossiers, without paging, so the two must be changed together to
    /// keep page totals right.
    /// </summary>
    public async Task<int> CountUserFilteredDossiers(
        Guid externalTenantId,
        Guid externalUserId,
        string? searchTerm,
        List<Guid>? statusIds,
        List<DeadlineStatus>? selectedDeadlines
    )
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        var nearExpiryThreshold = today.AddDays(14);

        // No Include is needed here; the navigations in the filter become joins and no entities
        // are loaded.
        var dossiers = _context.Dossiers
            .Where(d =>
                d.Tenant.ExternalId == externalTenantId &&
                !d.IsRemoved &&
                (d.CreatedByUser.ExternalId == externalUserId ||
                 d.AssignedUsers.Any(u => u.ExternalId == externalUserId)));

        if (!string.IsNullOrWhiteSpace(searchTerm))
        {
            var isNumeric = int.TryParse(searchTerm, out var dossierId);
            var parsedDate = ParseDate(searchTerm);
            var dateOnly = parsedDate.HasValue ? DateOnly.FromDateTime(parsedDate.Value) : (DateOnly?)null;

            dossiers = dossiers.Where(d =>
                EF.Functions.Like(d.Name, $"%{searchTerm}%") ||
                d.Deadline == dateOnly ||
                d.CreatedAt.Date == parsedDate ||
                (isNumeric && d.Id == dossierId));
        }

        if (statusIds?.Count > 0)
        {
            dossiers = dossiers.Where(d => statusIds.Contains(d.UserStatusKey));
        }

        if (selectedDeadlines?.Count > 0)
        {
            dossiers = dossiers.Where(d =>
                (d.Deadline < today && selectedDeadlines.Contains(DeadlineStatus.Expired)) ||
                (d.Deadline >= today && d.Deadline <= nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.NearExpiry)) ||
                (d.Deadline > nearExpiryThreshold && selectedDeadlines.Contains(DeadlineStatus.WithinTerm))
            );
        }

        // The count runs in the database.
        return await dossiers.CountAsync();
    }
}
