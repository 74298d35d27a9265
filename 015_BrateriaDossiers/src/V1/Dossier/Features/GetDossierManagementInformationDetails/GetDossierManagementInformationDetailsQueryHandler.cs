/*
 * Builds one page of management-information rows for dossiers, as an export for tenant
 * administrators and coordinators. Handle checks the caller's claims, resolves group scoping for
 * non-admins, and loads a page of dossiers from the repository. It then looks up status labels
 * only for dossiers whose latest status row has no text, and gathers metric history per dossier
 * number. That history merges stored metrics, the dossier's own snapshots and, when the window
 * includes today, live current metrics. Each dossier is then mapped to a DTO with throughput
 * seconds, its latest metric and a date-ordered snapshot list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Brateria.Core.Models;
using Brateria.Core.Providers;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;
using Brateria.Settings.Contracts.V1.Constants;
using Brateria.Settings.Contracts.V1.Masterdata.DossierUserStatus.Query;
using Brateria.Users.Contracts.V1.Group.Query;

namespace Brateria.Dossiers.V1.Dossier.Features.GetDossierManagementInformationDetails;

/// <summary>
/// Handles the <see cref="GetDossierManagementInformationDetailsQuery"/>.
/// </summary>
/// <param name="authenticatedCustomClaimsProvider">The authenticated custom claims provider.</param>
/// <param name="dossierRepository">The dossier repository.</param>
/// <param name="dossierMetricRepository">The dossier metric repository.</param>
/// <param name="sender">The MediatR sender.</param>
internal sealed class GetDossierManagementInformationDetailsQueryHandler(
    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
    IDossierRepository                 dossierRepository,
    IDossierMetricRepository           dossierMetricRepository,
    ISender                            sender
) : IRequestHandler<GetDossierManagementInformationDetailsQuery, GetDossierManagementInformationDetailsResult>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    private readonly IDossierRepository                 _dossierRepository                 = dossierRepository;
    private readonly IDossierMetricRepository           _dossierMetricRepository           = dossierMetricRepository;
    private readonly ISender                            _sender                            = sender;

    /// <summary>
    /// Handles the query by retrieving paged dossier management information details.
    /// </summary>
    /// <param name="request">The query request.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the query result.</returns>
    public async Task<GetDossierManagementInformationDetailsResult> Handle(
        GetDossierManagementInformationDetailsQuery request,
        CancellationToken cancellationToken
    )
    {
        var userClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Callers without a tenant or user id get an empty result, not an exception; this runs
        // before the role check, so even users without the role get the empty result here.
        if (userClaims.VirtualTenantId is null || userClaims.UserExternalId is null) return new GetDossierManagementInformationDetailsResult();

        // Only tenant administrators and coordinators pass this check, so a global or IdP admin
        // who holds neither tenant role is still rejected.
        if (!userClaims.IsTenantAdministrator && !userClaims.IsTenantCoordinator)
        {
            throw new UnauthorizedAccessException("Only tenant administrators and coordinators may export management information.");
        }

        // A missing, zero or negative page size becomes 10, which also keeps the division for
        // PageAmount below from dividing by zero; PageNumber is passed through unchanged.
        var pageSize = request.PageSize ?? 10;
        if (pageSize <= 0) pageSize = 10;

        // This admin test is wider than the role check above, so a coordinator who is none of
        // these admins ends up in the scoped branch.
        var isAdmin = userClaims.IsGlobalAdmin || userClaims.IsIdpTenantAdmin || userClaims.IsTenantAdministrator;
        // Admins pass an empty group list and a null user id; all other callers pass their user id
        // and the ids of their groups that could be resolved, and the repository applies that
        // scoping.
        IReadOnlyCollection<Guid> dossierGroupExternalIds = isAdmin
            ? Array.Empty<Guid>()
            : await GetDossierGroupExternalIdsAsync(userClaims.Groups, userClaims.VirtualTenantId.Value, cancellationToken);

        var (dossiers, total) = await _dossierRepository.GetAllDossiersAsync(
            userClaims.VirtualTenantId.Value,
            isAdmin ? null : userClaims.UserExternalId.Value,
            dossierGroupExternalIds,
            request.SearchTerm,
            request.StatusIds,
            request.SelectedDeadlines,
            request.StartDate,
            request.EndDate,
            request.IncludeRemovedDossiers,
            pageSize,
            request.PageNumber,
            cancellationToken
        );

        // The page is materialised once because it is enumerated again by the status lookup, the
        // metric lookup and the mapping.
        var dossiersList = dossiers.ToList();

        // Lookup current status values for the current dossier current statuses.
        var currentStatusValues = await GetCurrentStatusValuesAsync(dossiersList, userClaims.VirtualTenantId.Value, cancellationToken);

        // Get metrics for dossiers between the effective metrics window. Metrics can only exist from the export service implementation date onwards.
        var effectiveMetricsStartDate = GetEffectiveMetricsStartDate(request.StartDate, request.MetricsAvailableFrom);
        // The stored-metrics query uses the later of the requested start and the availability
        // date, while snapshots and live metrics are filtered by availability and, for snapshots,
        // the end date.
        var metrics = await GetMetricsWithLiveFallback(dossiersList, effectiveMetricsStartDate, request.EndDate, request.MetricsAvailableFrom);

        // Map dossier throughput details to dossier management information response dto's, including metric snapshots and throughput calculations.
        var dossierResponseDto = dossiersList.Select(dossier => MapDossier(dossier, metrics.GetValueOrDefault(dossier.DossierNumber) ?? Array.Empty<MetricDossier>(), currentStatusValues)).ToList();

        // PageAmount is (total - 1) / pageSize floored at zero, i.e. the zero-based index of the
        // last page: 25 dossiers at 10 per page give 24 / 10 = 2, and 0 dossiers give -1 / 10 = 0.
        return new GetDossierManagementInformationDetailsResult
        {
            Dossiers   = dossierResponseDto,
            Total      = total,
            PageAmount = Math.Max((total - 1) / pageSize, 0),
        };
    }

    /// <summary>
    /// Returns, per dossier number, that dossier's metrics sorted by date with at most one metric
    /// per date among added snapshots; dossiers with nothing found may be missing from the
    /// dictionary, and Handle then uses an empty array.
    /// </summary>
    private async Task<IReadOnlyDictionary<int, IReadOnlyCollection<MetricDossier>>> GetMetricsWithLiveFallback(
        IReadOnlyCollection<DossierThroughputDetails> dossiers,
        DateOnly? startDate,
        DateOnly? endDate,
        DateOnly? metricsAvailableFrom
    )
    {
        // Metrics are keyed by dossier number, which is what is passed to the repository and used
        // as the dictionary key throughout.
        var dossierNumbers = dossiers.Select(dossier => dossier.DossierNumber).ToList();

        // Get metrics.
        var metrics = (await _dossierMetricRepository.GetMetricsByDossierIds(dossierNumbers, startDate, endDate))
            .ToDictionary(item => item.Key, item => item.Value.Where(metric => IsMetricAvailable(metric, metricsAvailableFrom)).ToList());

        // Snapshots stored on the dossier are merged in because they can be newer than the rows in
        // the metrics table.
        foreach (var dossier in dossiers)
        {
            // Add some metric snapshots when creating export, because they might be newer than the ones in the metrics table.
            foreach (var snapshot in GetDossierMetricSnapshots(dossier))
            {
                // Snapshots are filtered by the availability date and the end date only; they are
                // not checked against the start date.
                if (!IsMetricAvailable(snapshot, metricsAvailableFrom) || (endDate is not null && snapshot.Date > endDate.Value))
                {
                    continue;
                }

                // A dossier with no stored metrics gets a new list here, so a snapshot alone is
                // enough to give it a history.
                if (!metrics.TryGetValue(dossier.DossierNumber, out var dossierMetrics))
                {
                    dossierMetrics = [];
                    metrics[dossier.DossierNumber] = dossierMetrics;
                }

                // A stored metric wins over a snapshot with the same date; the list is re-sorted
                // after each insert to keep date order for the mapper.
                if (dossierMetrics.All(metric => metric.Date != snapshot.Date))
                {
                    dossierMetrics.Add(snapshot);
                    dossierMetrics.Sort((left, right) => left.Date.CompareTo(right.Date));
                }
            }
        }

        // Add the current metric for dossiers that do not have metrics in the historic table for different reasons.
        var dossierNumbersWithoutHistoricMetrics = dossierNumbers
            .Where(dossierNumber => !metrics.TryGetValue(dossierNumber, out var dossierMetrics) || dossierMetrics.Count == 0)
            .ToList();

        // The live fallback only runs when some dossiers still have no metrics and the requested
        // window includes today, since current values would be misleading for a window entirely in
        // the past or future.
        if (dossierNumbersWithoutHistoricMetrics.Count == 0 || !ShouldUseLiveFallback(startDate, endDate))
        {
            return metrics.ToDictionary(item => item.Key, item => (IReadOnlyCollection<MetricDossier>)item.Value);
        }

        // Only dossiers still lacking metrics are queried, keeping this second lookup as small as
        // possible.
        var currentMetrics = await _dossierMetricRepository.GetCurrentMetricsByDossierIds(dossierNumbersWithoutHistoricMetrics);

        foreach (var currentMetric in currentMetrics.Where(metric => IsMetricAvailable(metric.Value, metricsAvailableFrom)))
        {
            // Each remaining dossier gets a one-item history holding its current metric; a current
            // metric before the availability date is skipped, leaving the dossier without metrics.
            metrics[currentMetric.Key] = new List<MetricDossier>(1) { currentMetric.Value };
        }

        return metrics.ToDictionary(item => item.Key, item => (IReadOnlyCollection<MetricDossier>)item.Value);
    }

    /// <summary>
    /// Returns the later of the two dates, or whichever one is set; for example a start before the
    /// availability date yields the availability date, because no stored metrics can exist earlier.
    /// </summary>
    private static DateOnly? GetEffectiveMetricsStartDate(DateOnly? startDate, DateOnly? metricsAvailableFrom)
    {
        if (startDate is null)
        {
            return metricsAvailableFrom;
        }

        if (metricsAvailableFrom is null)
        {
            return startDate;
        }

        return startDate.Value > metricsAvailableFrom.Value
            ? startDate
            : metricsAvailableFrom;
    }

    /// <summary>
    /// With no availability date every metric counts; otherwise the metric's date must be on or
    /// after it.
    /// </summary>
    private static bool IsMetricAvailable(MetricDossier metric, DateOnly? metricsAvailableFrom)
    {
        return metricsAvailableFrom is null || metric.Date >= metricsAvailableFrom.Value;
    }

    /// <summary>
    /// A dossier's snapshot list takes precedence; the single MetricSnapshot is used only when that
    /// list is empty, and neither gives an empty result.
    /// </summary>
    private static IReadOnlyCollection<MetricDossier> GetDossierMetricSnapshots(DossierThroughputDetails dossier)
    {
        if (dossier.MetricSnapshots.Count > 0)
        {
            return dossier.MetricSnapshots;
        }

        return dossier.MetricSnapshot is null
            ? []
            : [dossier.MetricSnapshot];
    }

    /// <summary>
    /// An unbounded window always qualifies; otherwise today's UTC date must fall within it, with a
    /// missing bound treated as open. A window ending yesterday returns false.
    /// </summary>
    private static bool ShouldUseLiveFallback(DateOnly? startDate, DateOnly? endDate)
    {
        if (startDate is null && endDate is null)
        {
            return true;
        }

        var today        = DateOnly.FromDateTime(DateTime.UtcNow);
        var startsBefore = startDate is null || startDate.Value <= today;
        var endsAfter    = endDate is null || endDate.Value >= today;

        return startsBefore && endsAfter;
    }

    /// <summary>
    /// Sends one group query per name in turn; names that resolve to nothing are skipped and
    /// repeated names are not de-duplicated.
    /// </summary>
    private async Task<IReadOnlyCollection<Guid>> GetDossierGroupExternalIdsAsync(
        IReadOnlyCollection<string> groupNames,
        Guid                        virtualTenantId,
        CancellationToken           cancellationToken
    )
    {
        var groupExternalIds = new List<Guid>();

        foreach (var groupName in groupNames)
        {
            // The group name is sent as the query's ExternalId together with the tenant.
            var group = await _sender.Send(new GetGroupByNameAndVirtualTenantIdQuery { ExternalId = groupName, VirtualTenantId = virtualTenantId }, cancellationToken);
            if (group is not null)
            {
                groupExternalIds.Add(group.GroupId);
            }
        }

        return groupExternalIds;
    }

    /// <summary>
    /// Status labels are needed only for dossiers whose latest status row, by Start, has blank
    /// text, since GetCurrentStatus uses the row text first.
    /// </summary>
    private async Task<IReadOnlyDictionary<Guid, string>> GetCurrentStatusValuesAsync(
        IReadOnlyCollection<DossierThroughputDetails> dossiers,
        Guid                                          virtualTenantId,
        CancellationToken                             cancellationToken
    )
    {
        // Collect all unique current status keys from the dossiers.
        var currentStatusKeys = dossiers
            .Where(dossier => string.IsNullOrWhiteSpace(dossier.StatusRows.OrderBy(row => row.Start).LastOrDefault()?.Status))
            .Select(dossier => dossier.CurrentStatusKey)
            .Where(key => key.HasValue)
            .Select(key => key!.Value)
            .ToHashSet();

        // When every dossier already has row text or no current status key, the settings query is
        // skipped entirely.
        if (currentStatusKeys.Count == 0)
        {
            return new Dictionary<Guid, string>();
        }

        // A null response is treated as an empty list; ToDictionary throws if the filtered
        // statuses hold the same key twice.
        var statuses = await _sender.Send(new GetDossierUserStatusesQuery { VirtualTenantId = virtualTenantId }, cancellationToken);

        return (statuses ?? [])
               .Where(status => status.Key.HasValue && currentStatusKeys.Contains(status.Key.Value))
               .Where(status => !string.IsNullOrWhiteSpace(status.Value))
               .ToDictionary(status => status.Key!.Value, status => status.Value!);
    }

    /// <summary>
    /// Status rows are ordered by Start once and that order is shared by the start time, end time,
    /// current status and comment so that all of them agree.
    /// </summary>
    private static GetDossierManagementInformationDetailsResponseDto MapDossier(
        DossierThroughputDetails               dossier,
        IReadOnlyCollection<MetricDossier>     metrics,
        IReadOnlyDictionary<Guid, string>      currentStatusValues
    )
    {
        // Later steps depend on this order: the first row gives the start and the last row decides
        // the end and the current status.
        var statusRows = dossier.StatusRows.OrderBy(row => row.Start).ToList();
        var statusRowsDto = statusRows.Select(MapStatusRow).ToList();
        var createdAtUtc = NormalizeUtc(dossier.CreatedAtUtc);
        // The first status row's Start is used as is; only the creation time goes through
        // NormalizeUtc, and it is the fallback when there are no rows.
        var startedAtUtc = statusRows.FirstOrDefault()?.Start ?? createdAtUtc;
        var endedAtUtc = GetEndedAtUtc(dossier, statusRows);
        // The latest metric by date becomes Metric, and all metrics in ascending date order become
        // Snapshots.
        var orderedMetrics = metrics.OrderBy(metric => metric.Date).ToList();
        var latestMetric = orderedMetrics.LastOrDefault();

        return new GetDossierManagementInformationDetailsResponseDto
        {
            DossierNumber  = dossier.DossierNumber,
            DossierName    = dossier.DossierName,
            CreatedAtUtc   = createdAtUtc,
            StartedAtUtc   = startedAtUtc,
            EndedAtUtc     = endedAtUtc,
            Deadline       = dossier.Deadline,
            CurrentStatus  = GetCurrentStatus(dossier, statusRows, currentStatusValues),
            TotalThroughputSeconds = startedAtUtc is not null && endedAtUtc is not null
                ? GetDurationSeconds(startedAtUtc.Value, endedAtUtc.Value)
                : null,
            Comment                = statusRows.Where(row => !string.IsNullOrWhiteSpace(row.Comment)).OrderByDescending(row => row.Start).Select(row => row.Comment).FirstOrDefault(),
            Metric                 = latestMetric is null ? null : MapMetric(latestMetric),
            Snapshots              = orderedMetrics.Select(MapManagementInformationSnapshot).ToList(),
            StatusRows             = statusRowsDto,
        };
    }

    /// <summary>
    /// The combined totals are sums: processing combined is processing + validating + saved, for
    /// example 3 + 2 + 5 = 10, and anonymized combined is anonymized + locked; saved is also
    /// reported on its own.
    /// </summary>
    private static GetDossierManagementInformationMetricResponseDto MapMetric(MetricDossier metric)
    {
        return new GetDossierManagementInformationMetricResponseDto
        {
            MetricDate                          = metric.Date,
            TotalInNew                         = metric.TotalInNew,
            TotalValidationReady               = metric.TotalValidationReady,
            TotalSaved                         = metric.TotalSaved,
            TotalError                         = metric.TotalError,
            TotalFailure                       = metric.TotalFailure,
            TotalAnonymized                    = metric.TotalAnonymized,
            TotalProcessingCombined            = metric.TotalProcessing + metric.TotalValidating + metric.TotalSaved,
            TotalAnonymizedCombined            = metric.TotalAnonymized + metric.TotalLocked,
            Total                              = metric.Total,
            TotalStartPages                    = metric.TotalStartPages,
            TotalRemovedPages                  = metric.TotalRemovedPages,
            TotalRemainingPages                = metric.TotalRemainingPages,
            TotalOriginalDocuments             = metric.TotalOriginalDocuments,
            TotalRemainingDocuments            = metric.TotalRemainingDocuments,
            TotalDeduplicatedDocuments         = metric.TotalDeduplicatedDocuments,
            TotalRemovedDocuments              = metric.TotalRemoved,
            TotalPermanentlyDeletedDocuments   = metric.TotalPermanentlyDeletedDocuments,
            TotalInvolvedUsers                 = metric.TotalInvolvedUsers,
        };
    }

    /// <summary>
    /// Uses the same field mapping and combined sums as MapMetric, with the metric's date reported
    /// as Date for each entry in the snapshot list.
    /// </summary>
    private static GetDossierManagementInformationSnapshotResponseDto MapManagementInformationSnapshot(MetricDossier metric)
    {
        return new GetDossierManagementInformationSnapshotResponseDto
        {
            Date                               = metric.Date,
            TotalInNew                         = metric.TotalInNew,
            TotalValidationReady               = metric.TotalValidationReady,
            TotalSaved                         = metric.TotalSaved,
            TotalError                         = metric.TotalError,
            TotalFailure                       = metric.TotalFailure,
            TotalAnonymized                    = metric.TotalAnonymized,
            TotalProcessingCombined            = metric.TotalProcessing + metric.TotalValidating + metric.TotalSaved,
            TotalAnonymizedCombined            = metric.TotalAnonymized + metric.TotalLocked,
            Total                              = metric.Total,
            TotalStartPages                    = metric.TotalStartPages,
            TotalRemovedPages                  = metric.TotalRemovedPages,
            TotalRemainingPages                = metric.TotalRemainingPages,
            TotalOriginalDocuments             = metric.TotalOriginalDocuments,
            TotalRemainingDocuments            = metric.TotalRemainingDocuments,
            TotalDeduplicatedDocuments         = metric.TotalDeduplicatedDocuments,
            TotalRemovedDocuments              = metric.TotalRemoved,
            TotalPermanentlyDeletedDocuments   = metric.TotalPermanentlyDeletedDocuments,
            TotalInvolvedUsers                 = metric.TotalInvolvedUsers,
        };
    }

    /// <summary>
    /// Each row's duration comes from its own Start and End and is null while the row is still
    /// open.
    /// </summary>
    private static GetDossierThroughputStatusHistoryResponseDto MapStatusRow(DossierThroughputStatusHistoryRow row)
    {
        return new GetDossierThroughputStatusHistoryResponseDto
        {
            StatusHistoryId = row.StatusHistoryId,
            Status = row.Status,
            Start = row.Start,
            End = row.End,
            DurationSeconds = GetDurationSeconds(row),
            Comment = row.Comment,
        };
    }

    /// <summary>
    /// A dossier counts as ended at the Start of its last row when that row has the literal status
    /// text shown or the completed status key; otherwise a removed dossier with a planned removal
    /// date ends at midnight UTC of that date, and any other dossier has no end.
    /// </summary>
    private static DateTime? GetEndedAtUtc(DossierThroughputDetails dossier, IList<DossierThroughputStatusHistoryRow> orderedStatusRows)
    {
        var lastStatusRow = orderedStatusRows.LastOrDefault();

        if (lastStatusRow is not null
            && (lastStatusRow.Status == "Verwijderd"
                || lastStatusRow.StatusKey == SystemSettingsConstants.DossierUserStatusCompleted))
        {
            return lastStatusRow.Start;
        }

        if (dossier.IsRemoved && dossier.PlannedRemovalDate is not null)
        {
            return dossier.PlannedRemovalDate.Value.ToDateTime(TimeOnly.MinValue, DateTimeKind.Utc);
        }

        return null;
    }

    /// <summary>
    /// The latest row's status text is preferred; the label looked up by CurrentStatusKey is used
    /// only when that text is blank, and an empty string is returned when neither is available.
    /// </summary>
    private static string GetCurrentStatus(
        DossierThroughputDetails           dossier,
        List<DossierThroughputStatusHistoryRow> orderedStatusRows,
        IReadOnlyDictionary<Guid, string>  currentStatusValues
    )
    {
        var lastStatus = orderedStatusRows.LastOrDefault()?.Status;
        if (!string.IsNullOrWhiteSpace(lastStatus))
        {
            return lastStatus;
        }

        return dossier.CurrentStatusKey is not null && currentStatusValues.TryGetValue(dossier.CurrentStatusKey.Value, out var statusValue)
            ? statusValue
            : string.Empty;
    }

    private static long? GetDurationSeconds(DossierThroughputStatusHistoryRow row)
    {
        // An open row or one whose End precedes its Start gets no duration rather than a negative
        // one.
        if (row.End is null || row.End.Value < row.Start)
        {
            return null;
        }

        var duration = row.End.Value - row.Start;
        // Seconds are rounded half away from zero, so 90.5 seconds becomes 91 and 90.4 becomes 90.
        return Convert.ToInt64(Math.Round(duration.TotalSeconds, MidpointRounding.AwayFromZero));
    }

    private static long? GetDurationSeconds(DateTime start, DateTime end)
    {
        // A start after the end yields null, so TotalThroughputSeconds is never negative.
        if (end < start)
        {
            return null;
        }

        var duration = end - start;
        return Convert.ToInt64(Math.Round(duration.TotalSeconds, MidpointRounding.AwayFromZero));
    }

    /// <summary>
    /// A null input has no Kind and falls to the last arm, which returns null; Unspecified values
    /// are labelled UTC without shifting the clock time, while Local values are converted.
    /// </summary>
    private static DateTime? NormalizeUtc(DateTime? dateTime)
    {
        return dateTime?.Kind switch
        {
            DateTimeKind.Utc   => dateTime.Value,
            DateTimeKind.Local => dateTime.Value.ToUniversalTime(),
            _                  => dateTime.HasValue ? DateTime.SpecifyKind(dateTime.Value, DateTimeKind.Utc) : null,
        };
    }

    /// <summary>
    /// Same rules as the nullable overload for a value that is always present: UTC stays, Local is
    /// converted, and Unspecified is relabelled as UTC.
    /// </summary>
    private static DateTime NormalizeUtc(DateTime dateTime)
    {
        return dateTime.Kind switch
        {
            DateTimeKind.Utc   => dateTime,
            DateTimeKind.Local => dateTime.ToUniversalTime(),
            _                  => DateTime.SpecifyKind(dateTime, DateTimeKind.Utc),
        };
    }
}
