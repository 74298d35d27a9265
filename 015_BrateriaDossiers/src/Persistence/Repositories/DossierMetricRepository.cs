/*
 * Computes daily metric snapshots per dossier from its documents, subsets, users and activity,
 * stores them in MetricsDossier and reads them back. CreateMetricDossier does all the calculation,
 * using the two document query helpers and GetInvolvedUserCount. SetMetrics,
 * UpsertCurrentMetricByDossierId, GetCurrentMetricsByDossierIds and GetCurrentMetricByDossierId
 * all call it. SetMetrics backfills the days after the latest stored date up to yesterday, using
 * GetMissingMetricDates and GetDateRange; when no day is missing it recalculates yesterday's rows
 * with UpdateMetricDossier. Changes are committed only by the SaveChangesAsync calls at the end of
 * SetMetrics and UpsertCurrentMetricByDossierId.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Constants;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Enums;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class DossierMetricRepository : IDossierMetricRepository
{
    /// <summary>
    /// Queries on this context that omit AsNoTracking return tracked rows, which is what lets
    /// UpdateMetricDossier's changes reach the database on save.
    /// </summary>
    private readonly IDossiersDbContext _dossierDbContext;
    /// <summary>
    /// Used only by GetInvolvedUserCount, to turn activity user names into external user ids.
    /// </summary>
    private readonly IActivityUserExternalIdResolver _activityUserExternalIdResolver;

    public DossierMetricRepository(
        IDossiersDbContext dossierDbContext,
        IActivityUserExternalIdResolver activityUserExternalIdResolver
    )
    {
        _dossierDbContext = dossierDbContext;
        _activityUserExternalIdResolver = activityUserExternalIdResolver;
    }

    /// <summary>
    /// Flag rule: IsMonthly keeps only month-end rows, otherwise IsWeekly keeps only week-end rows,
    /// and with both false no flag filter applies. The row is tracked, so SetMetrics can change it
    /// in place; null means no row exists for that dossier and exact date.
    /// </summary>
    public async Task<MetricDossier?> GetMetricByDossierId(int dossierId, DateOnly startDate, bool IsMonthly, bool IsWeekly)
    {
        return await _dossierDbContext.MetricsDossier
            .Where(s => IsMonthly
              ? s.FlagEndMonth
              : !IsWeekly || s.FlagEndWeek)
            .FirstOrDefaultAsync(s => s.DossierId == dossierId && s.Date == startDate);
    }

    /// <summary>
    /// Both range bounds are inclusive and the same flag rule applies; for example a whole-month
    /// range with IsMonthly set yields only the row for the month's last day.
    /// </summary>
    public async Task<IEnumerable<MetricDossier>> GetMetricsByDossierIdRange(int dossierId, DateOnly startDate, DateOnly endDate, bool IsMonthly, bool IsWeekly)
    {
        return await _dossierDbContext.MetricsDossier
              .Where(s => s.DossierId == dossierId)
              .Where(s => s.Date <= endDate && s.Date >= startDate)
              .Where(s => IsMonthly
                ? s.FlagEndMonth
                : !IsWeekly || s.FlagEndWeek)
              .OrderBy(s => s.Date)
              .ToListAsync();
    }

    /// <summary>
    /// Read-only listing of every stored row for the dossier, oldest first.
    /// </summary>
    public async Task<IEnumerable<MetricDossier>> GetAllMetricsByDossierId(int dossierId)
    {
        return await _dossierDbContext.MetricsDossier
            .Where(s => s.DossierId == dossierId)
            .OrderBy(s => s.Date)
            .AsNoTracking()
            .ToListAsync();
    }

    /// <summary>
    /// Duplicate ids are collapsed, and an empty input returns an empty dictionary without
    /// querying. Rows are sorted newest first and GroupBy keeps source order inside each group, so
    /// First is the latest row within the optional inclusive bounds; dossiers with no matching row
    /// get no key.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, MetricDossier>> GetLatestMetricsByDossierIds(
        IEnumerable<int> dossierIds,
        DateOnly? startDate = null,
        DateOnly? endDate = null)
    {
        var ids = dossierIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return new Dictionary<int, MetricDossier>();
        }

        var query = _dossierDbContext.MetricsDossier
            .Where(metric => ids.Contains(metric.DossierId));

        if (startDate.HasValue)
        {
            query = query.Where(metric => metric.Date >= startDate.Value);
        }

        if (endDate.HasValue)
        {
            query = query.Where(metric => metric.Date <= endDate.Value);
        }

        var metrics = await query
            .OrderByDescending(metric => metric.Date)
            .AsNoTracking()
            .ToListAsync();

        return metrics
            .GroupBy(metric => metric.DossierId)
            .ToDictionary(group => group.Key, group => group.First());
    }

    /// <summary>
    /// Same filtering as GetLatestMetricsByDossierIds, but each list holds all matching rows oldest
    /// first; dossiers without rows get no key.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, IReadOnlyCollection<MetricDossier>>> GetMetricsByDossierIds(
        IEnumerable<int> dossierIds,
        DateOnly? startDate = null,
        DateOnly? endDate = null)
    {
        var ids = dossierIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return new Dictionary<int, IReadOnlyCollection<MetricDossier>>();
        }

        var query = _dossierDbContext.MetricsDossier
            .Where(metric => ids.Contains(metric.DossierId));

        if (startDate.HasValue)
        {
            query = query.Where(metric => metric.Date >= startDate.Value);
        }

        if (endDate.HasValue)
        {
            query = query.Where(metric => metric.Date <= endDate.Value);
        }

        var metrics = await query
            .OrderBy(metric => metric.Date)
            .AsNoTracking()
            .ToListAsync();

        return metrics
            .GroupBy(metric => metric.DossierId)
            .ToDictionary(
                group => group.Key,
                group => (IReadOnlyCollection<MetricDossier>)group.ToList());
    }

    /// <summary>
    /// Computes live figures for today's UTC date without storing them; dossiers are handled one
    /// after another because each calculation runs several queries on the same context.
    /// </summary>
    public async Task<IReadOnlyDictionary<int, MetricDossier>> GetCurrentMetricsByDossierIds(IEnumerable<int> dossierIds)
    {
        var ids = dossierIds.Distinct().ToList();
        if (ids.Count == 0)
        {
            return new Dictionary<int, MetricDossier>();
        }

        var date = DateOnly.FromDateTime(DateTime.UtcNow);
        var metrics = new Dictionary<int, MetricDossier>();

        foreach (var dossierId in ids)
        {
            metrics[dossierId] = await CreateMetricDossier(dossierId, date);
        }

        return metrics;
    }

    /// <summary>
    /// Matches on the exact date regardless of flags; an existing row keeps its Id and receives the
    /// fresh values, otherwise the calculated row is added.
    /// </summary>
    public async Task UpsertCurrentMetricByDossierId(int dossierId, DateOnly date)
    {
        var existingMetric = await _dossierDbContext.MetricsDossier
            .FirstOrDefaultAsync(metric => metric.DossierId == dossierId && metric.Date == date);
        var calculatedMetric = await CreateMetricDossier(dossierId, date);

        if (existingMetric == null)
        {
            await _dossierDbContext.MetricsDossier.AddAsync(calculatedMetric);
        }
        else
        {
            UpdateMetricDossier(existingMetric, calculatedMetric);
        }

        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Latest snapshot date across all dossiers, not per dossier; the nullable cast makes an empty
    /// table yield null rather than a default date.
    /// </summary>
    private async Task<DateOnly?> GetLastStatistic()
    {
        return await _dossierDbContext.MetricsDossier
            .OrderByDescending(m => m.Date)
            .Select(m => (DateOnly?)m.Date)
            .FirstOrDefaultAsync();
    }

    /// <summary>
    /// Drops documents flagged deleted or deduplicated; "!= true" keeps rows whose flag is false or
    /// null. Removed documents stay in this set.
    /// </summary>
    private IQueryable<Document> GetCurrentMetricsByDossierIdQueryHandler(int dossierId)
    {
        return GetManagementInformationDocumentsByDossierIdQuery(dossierId)
            .Where(d => d.IsDeleted != true)
            .Where(d => d.IsRemovedWithDeduplication != true);
    }

    /// <summary>
    /// Base document set for every metric: the dossier's documents with a known original extension,
    /// excluding extensions listed in ZipFileTypes unless IsZipRelatedToDoc is set.
    /// </summary>
    private IQueryable<Document> GetManagementInformationDocumentsByDossierIdQuery(int dossierId)
    {
        return _dossierDbContext.Documents
            .Where(d => d.DossierId == dossierId)
            .Where(d => d.OriginalFileExtension != null)
            .Where(d => !FileExtensionConstants.ZipFileTypes.Contains(d.OriginalFileExtension!) || d.IsZipRelatedToDoc);
    }

    /// <summary>
    /// Intended to run once a day: stores a snapshot per dossier for each day not yet recorded,
    /// always stopping at yesterday.
    /// </summary>
    public async Task SetMetrics()
    {
        var date = DateTime.UtcNow;
        // Today is never stored here; yesterday is the last complete UTC day.
        var yesterday = DateOnly.FromDateTime(date.AddDays(-1));
        var lastStatisticDate = await GetLastStatistic();
        // GetDateRange is lazy; ToList materialises it here so Count and Last below see the same
        // dates.
        var missingDates = GetMissingMetricDates(lastStatisticDate, yesterday).ToList();
        // Bounds which dossiers are loaded: only those created by the last day being written,
        // which falls back to yesterday when nothing is missing.
        var lastMissingDate = missingDates.Count > 0 ? missingDates.Last() : yesterday;
        // Loads only id and creation time, so the per-date loop can skip young dossiers without
        // further queries.
        var dossiers = _dossierDbContext.Dossiers
                .Where(d => DateOnly.FromDateTime(d.CreatedAt) <= lastMissingDate)
                .Select(d => new { d.Id, d.CreatedAt })
                .ToList();

        // Rows are only added here, without checking for existing ones, since every missing date
        // lies after the latest stored date. Example: latest stored day N, yesterday N+2 gives
        // days N+1 and N+2; a dossier created on day N+2 gets only that row.
        foreach (var currentDate in missingDates)
        {
            foreach (var dossier in dossiers)
            {
                // A dossier gets no snapshot for days before it was created.
                if (DateOnly.FromDateTime(dossier.CreatedAt) > currentDate)
                {
                    continue;
                }

                await _dossierDbContext.MetricsDossier.AddAsync(await CreateMetricDossier(dossier.Id, currentDate));
            }
        }

        // When yesterday is already stored, its rows are recalculated; dossiers created since then
        // have no row yet and get a new one. Passing both flags false disables the flag filter in
        // GetMetricByDossierId.
        if (missingDates.Count == 0)
        {
            foreach (var dossier in dossiers)
            {
                var existingMetric = await GetMetricByDossierId(dossier.Id, yesterday, false, false);
                var calculatedMetric = await CreateMetricDossier(dossier.Id, yesterday);

                if (existingMetric == null)
                {
                    await _dossierDbContext.MetricsDossier.AddAsync(calculatedMetric);
                }
                else
                {
                    UpdateMetricDossier(existingMetric, calculatedMetric);
                }
            }
        }

        // One save covers every added and updated row, so nothing is persisted if an earlier step
        // throws.
        await _dossierDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// No stored date yields only yesterday, so a first run writes one day and does not backfill. A
    /// stored date on or after yesterday yields nothing. Otherwise the result runs from the day
    /// after the stored date through yesterday; that start never passes yesterday, so GetDateRange
    /// cannot throw.
    /// </summary>
    internal static IEnumerable<DateOnly> GetMissingMetricDates(DateOnly? lastDate, DateOnly yesterday)
    {
        if (!lastDate.HasValue)
        {
            return new List<DateOnly> { yesterday };
        }

        if (lastDate.Value >= yesterday)
        {
            return [];
        }

        return GetDateRange(lastDate.Value.AddDays(1), yesterday);
    }

    /// <summary>
    /// Every document query is limited to uploads on or before the given day, compared by calendar
    /// day. Each Count and Sum below runs as its own database query.
    /// </summary>
    private async Task<MetricDossier> CreateMetricDossier(int dossierId, DateOnly date)
    {
        // Keeps removed documents, so Total counts them as well; deleted and deduplicated ones are
        // excluded.
        var queryHandlerDocuments = GetCurrentMetricsByDossierIdQueryHandler(dossierId)
            .Where(d => DateOnly.FromDateTime(d.UploadedAt) <= date);

        var managementInformationDocuments = GetManagementInformationDocumentsByDossierIdQuery(dossierId)
            .Where(d => DateOnly.FromDateTime(d.UploadedAt) <= date);

        // Documents still present: not deleted, removed or deduplicated.
        var managementInformationDocumentsWithF = managementInformationDocuments
            .Where(d => d.IsDeleted != true)
            .Where(d => d.IsRemoved != true)
            .Where(d => d.IsRemovedWithDeduplication != true);

        // Same membership as the set above, reached from the query-handler set; state and error
        // counts use it.
        var managementInformationDocumentsWithFQH = queryHandlerDocuments
            .Where(x => !x.IsRemoved);

        // Subset rows are loaded only to be counted.
        var subsetsCount = await _dossierDbContext
            .Subsets.Where(x => x.DossierId == dossierId)
            .ToListAsync();

        // State counts require no error; a document with a ProcessState counts under that process
        // state and not under its State.
        var metricWithoutErrors = managementInformationDocumentsWithFQH.Where(x => x.ErrorState == null);
        var metricWithoutErrorAndNoState = metricWithoutErrors.Where(x => x.ProcessState == null);

        // Start pages prefer PageCountStart and residual pages prefer PageCountEnd, each falling
        // back to the other and then to 0. Example: a remaining document with start 10 and end 7
        // adds 10 read, 7 residual, 3 removed.
        var totalReadPages = managementInformationDocuments.Sum(x => x.PageCountStart ?? x.PageCountEnd ?? 0);
        var totalResidualPages = managementInformationDocumentsWithF.Sum(x => x.PageCountEnd ?? x.PageCountStart ?? 0);

        // Each call gets a new Id. FlagEndWeek marks Sundays; FlagEndMonth marks the month's last
        // day, so in a 30-day month only day 30 sets it.
        var calculatedMetric = new MetricDossier
        {
            Id = Guid.NewGuid(),
            DossierId = dossierId,
            Date = date,
            Total = queryHandlerDocuments.Count(),
            TotalRemoved = managementInformationDocuments.Count(x => x.IsRemoved == true && x.IsDeleted != true && x.IsRemovedWithDeduplication != true),
            TotalSubsets = subsetsCount.Count,

            TotalInNew = metricWithoutErrorAndNoState.Count(x => x.State == DocumentState.New),
            TotalValidationReady = metricWithoutErrorAndNoState.Count(x => x.State == DocumentState.ValidationReady),
            TotalSaved = metricWithoutErrorAndNoState.Count(x => x.State == DocumentState.Saved),
            TotalAnonymized = metricWithoutErrorAndNoState.Count(x => x.State == DocumentState.Anonymized),
            TotalLocked = metricWithoutErrorAndNoState.Count(x => x.State == DocumentState.Locked),
            TotalProcessing = metricWithoutErrors.Count(x => x.ProcessState == DocumentState.Processing),
            TotalValidating = metricWithoutErrors.Count(x => x.ProcessState == DocumentState.Validating),
            TotalFinalizing = metricWithoutErrors.Count(x => x.ProcessState == DocumentState.Finalizing),
            TotalQueued = metricWithoutErrors.Count(x => x.ProcessState == DocumentState.Queued),
            TotalSaving = metricWithoutErrors.Count(x => x.ProcessState == DocumentState.Saving),
            TotalError = managementInformationDocumentsWithFQH.Count(x => x.ErrorState == DocumentState.Error),
            TotalFailure = managementInformationDocumentsWithFQH.Count(x => x.ErrorState == DocumentState.Failure),

            // Page metrics
            TotalStartPages = totalReadPages,
            TotalRemovedPages = Math.Max(totalReadPages - totalResidualPages, 0),
            TotalRemainingPages = totalResidualPages,

            // Document metrics
            TotalOriginalDocuments = managementInformationDocuments.Count(),
            TotalRemainingDocuments = managementInformationDocumentsWithF.Count(),
            TotalDeduplicatedDocuments = managementInformationDocuments.Count(x => x.IsRemovedWithDeduplication == true),
            TotalPermanentlyDeletedDocuments = managementInformationDocuments.Count(x => x.IsDeleted == true),

            // User statistics
            TotalInvolvedUsers = await GetInvolvedUserCount(dossierId, date),

            // Report flags
            FlagEndWeek = date.DayOfWeek == DayOfWeek.Sunday,
            FlagEndMonth = date.Day == DateTime.DaysInMonth(date.Year, date.Month)
        };

        return calculatedMetric;
    }

    /// <summary>
    /// Counts distinct users from four sources: creator, assigned users, uploaders, and activity
    /// users resolved to ids in the dossier's tenant. The HashSet counts a user found in several
    /// sources once. If the dossier is missing, only uploaders are counted.
    /// </summary>
    private async Task<int> GetInvolvedUserCount(int dossierId, DateOnly date)
    {
        // The end-of-day cutoff keeps the activity filter inclusive of the whole day, matching the
        // day-based upload filter.
        var until = date.ToDateTime(TimeOnly.MaxValue);
        var involvedUserIds = new HashSet<int>();

        var dossierUsers = await _dossierDbContext.Dossiers
            .Where(d => d.Id == dossierId)
            .Select(d => new
            {
                d.TenantId,
                VirtualTenantId = d.Tenant.ExternalId,
                d.CreatedByUserId,
                AssignedUserIds = d.AssignedUsers.Select(user => user.Id).ToList()
            })
            .FirstOrDefaultAsync();

        if (dossierUsers != null)
        {
            involvedUserIds.Add(dossierUsers.CreatedByUserId);

            foreach (var userId in dossierUsers.AssignedUserIds)
            {
                involvedUserIds.Add(userId);
            }
        }

        // Uses the base set, so uploaders of deleted, removed or deduplicated documents still
        // count.
        var uploadingUserIds = await GetManagementInformationDocumentsByDossierIdQuery(dossierId)
            .Where(document => DateOnly.FromDateTime(document.UploadedAt) <= date)
            .Select(document => document.UploadedByUserId)
            .Distinct()
            .ToListAsync();

        foreach (var userId in uploadingUserIds)
        {
            involvedUserIds.Add(userId);
        }

        var activityUserNames = await _dossierDbContext.DocumentActivities
            .Where(activity => activity.DossierId == dossierId)
            .Where(activity => activity.TimeStamp <= until)
            .Select(activity => activity.UserName)
            .Distinct()
            .ToListAsync();

        if (dossierUsers != null)
        {
            // The tenant's ExternalId is passed to the resolver together with the distinct
            // activity user names.
            var resolvedExternalUserIds = await _activityUserExternalIdResolver
                .ResolveExternalUserIdsAsync(dossierUsers.VirtualTenantId, activityUserNames);

            // With no resolved ids the user query is skipped.
            if (resolvedExternalUserIds.Count > 0)
            {
                // Restricting to the dossier's tenant keeps an equal external id in another tenant
                // from being counted.
                var resolvedActivityUserIds = await _dossierDbContext.Users
                    .Where(user => user.TenantId == dossierUsers.TenantId)
                    .Where(user => resolvedExternalUserIds.Contains(user.ExternalId))
                    .Select(user => user.Id)
                    .ToListAsync();

                foreach (var userId in resolvedActivityUserIds)
                {
                    involvedUserIds.Add(userId);
                }
            }
        }

        return involvedUserIds.Count;
    }

    /// <summary>
    /// Copies every calculated value except Id, DossierId and Date, so the tracked row keeps its
    /// identity; a new MetricDossier field must be added here or updates will leave it stale.
    /// </summary>
    private static void UpdateMetricDossier(MetricDossier target, MetricDossier source)
    {
        target.Total = source.Total;
        target.TotalSubsets = source.TotalSubsets;
        target.TotalRemoved = source.TotalRemoved;
        target.TotalInNew = source.TotalInNew;
        target.TotalValidationReady = source.TotalValidationReady;
        target.TotalSaved = source.TotalSaved;
        target.TotalAnonymized = source.TotalAnonymized;
        target.TotalLocked = source.TotalLocked;
        target.TotalSaving = source.TotalSaving;
        target.TotalProcessing = source.TotalProcessing;
        target.TotalValidating = source.TotalValidating;
        target.TotalFinalizing = source.TotalFinalizing;
        target.TotalQueued = source.TotalQueued;
        target.TotalError = source.TotalError;
        target.TotalFailure = source.TotalFailure;
        target.TotalStartPages = source.TotalStartPages;
        target.TotalRemovedPages = source.TotalRemovedPages;
        target.TotalRemainingPages = source.TotalRemainingPages;
        target.TotalOriginalDocuments = source.TotalOriginalDocuments;
        target.TotalRemainingDocuments = source.TotalRemainingDocuments;
        target.TotalDeduplicatedDocuments = source.TotalDeduplicatedDocuments;
        target.TotalPermanentlyDeletedDocuments = source.TotalPermanentlyDeletedDocuments;
        target.TotalInvolvedUsers = source.TotalInvolvedUsers;
        target.FlagEndWeek = source.FlagEndWeek;
        target.FlagEndMonth = source.FlagEndMonth;
    }

    /// <summary>
    /// Calculates for today's UTC date without storing anything; the week and month flags are not
    /// mapped into the DTO.
    /// </summary>
    public async Task<GetMetricResponseDto?> GetCurrentMetricByDossierId(int dossierId)
    {
        var metricDossier = await CreateMetricDossier(dossierId, DateOnly.FromDateTime(DateTime.UtcNow))!;

        return new GetMetricResponseDto
        {
            Date = metricDossier.Date,
            Total = metricDossier.Total,
            TotalRemoved = metricDossier.TotalRemoved,
            TotalSubsets = metricDossier.TotalSubsets,
            TotalInNew = metricDossier.TotalInNew,
            TotalValidationReady = metricDossier.TotalValidationReady,
            TotalSaved = metricDossier.TotalSaved,
            TotalAnonymized = metricDossier.TotalAnonymized,
            TotalLocked = metricDossier.TotalLocked,
            TotalProcessing = metricDossier.TotalProcessing,
            TotalValidating = metricDossier.TotalValidating,
            TotalFinalizing = metricDossier.TotalFinalizing,
            TotalQueued = metricDossier.TotalQueued,
            TotalSaving = metricDossier.TotalSaving,
            TotalError = metricDossier.TotalError,
            TotalFailure = metricDossier.TotalFailure,
            TotalStartPages = metricDossier.TotalStartPages,
            TotalRemovedPages = metricDossier.TotalRemovedPages,
            TotalRemainingPages = metricDossier.TotalRemainingPages,
            TotalOriginalDocuments = metricDossier.TotalOriginalDocuments,
            TotalRemainingDocuments = metricDossier.TotalRemainingDocuments,
            TotalDeduplicatedDocuments = metricDossier.TotalDeduplicatedDocuments,
            TotalPermanentlyDeletedDocuments = metricDossier.TotalPermanentlyDeletedDocuments,
            TotalInvolvedUsers = metricDossier.TotalInvolvedUsers
        };
    }

    /// <summary>
    /// Both ends are inclusive, so equal dates yield one day. As an iterator, the argument check
    /// throws on first enumeration, not when the method is called.
    /// </summary>
    public static IEnumerable<DateOnly> GetDateRange(DateOnly startDate, DateOnly endDate)
    {
        if (endDate < startDate)
        {
            throw new ArgumentException("endDate must be greater than or equal to startDate");
        }

        while (startDate <= endDate)
        {
            yield return startDate;
            startDate = startDate.AddDays(1);
        }
    }
}
