/*
 * Turns one dossier throughput row into its view model. Scalar fields are copied, with fallbacks
 * for a blank name and a missing status; the current metric and every snapshot become dossier
 * metric view models; and each status history row is copied one to one. MapMetric and MapSnapshot
 * apply the same rules to two different source types, so any change to how counters are derived
 * must be made in both.
 */
using GetDossierManagementInformationMetricResponseDto = Brateria.Dossiers.Contracts.V1.Dossier.Dto.GetDossierManagementInformationMetricResponseDto;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Dossiers.Dto;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

/// <inheritdoc />
[ScopedLifetime]
internal sealed class DossierThroughputViewModelCreator : ICreator<GetDossierThroughputDetailsResponseDto, DossierThroughputViewModel>
{
    /// <inheritdoc />
    public ValueTask<DossierThroughputViewModel> CreateAsync(GetDossierThroughputDetailsResponseDto source)
    {
        // The work is synchronous and the result is wrapped in a completed ValueTask. A blank or
        // whitespace name falls back to the number, so dossier 42 with no name shows as "Dossier
        // 42". A null status becomes an empty string and a null Metric stays null. Snapshots and
        // StatusRows must not be null, because Select throws ArgumentNullException on a null
        // source.
        return ValueTask.FromResult(new DossierThroughputViewModel
        {
            DossierId = source.DossierNumber,
            DossierName = string.IsNullOrWhiteSpace(source.DossierName) ? $"Dossier {source.DossierNumber}" : source.DossierName,
            Status = source.CurrentStatus ?? string.Empty,
            CreatedAtUtc = source.CreatedAtUtc,
            StartedAtUtc = source.StartedAtUtc,
            EndedAtUtc = source.EndedAtUtc,
            Deadline = source.Deadline,
            TotalThroughputSeconds = source.TotalThroughputSeconds,
            Comment = source.Comment,
            Metric = source.Metric is null ? null : MapMetric(source.Metric),
            MetricSnapshots = source.Snapshots.Select(MapSnapshot).ToList(),
            StatusRows = source.StatusRows.Select(row => new DossierThroughputStatusHistoryViewModel
            {
                StatusHistoryId = row.StatusHistoryId,
                Status = row.Status,
                Start = row.Start,
                End = row.End,
                DurationSeconds = row.DurationSeconds,
                Comment = row.Comment
            }).ToList()
        });
    }

    /// <summary>
    /// The processing and locked counts are derived rather than copied. The saved count is
    /// subtracted from the combined processing count, and the anonymized count from the combined
    /// anonymized count, each clamped at zero: combined 10 and saved 4 give 6, while combined 3 and
    /// saved 5 give 0. Counters such as TotalValidating or TotalQueued are not set and keep the
    /// view model's defaults. TotalRemoved takes the removed document count.
    /// </summary>
    private static DossierMetricViewModel MapMetric(GetDossierManagementInformationMetricResponseDto metric)
        => new()
        {
            Date = metric.MetricDate,
            TotalInNew = metric.TotalInNew,
            TotalValidationReady = metric.TotalValidationReady,
            TotalSaved = metric.TotalSaved,
            TotalError = metric.TotalError,
            TotalFailure = metric.TotalFailure,
            TotalAnonymized = metric.TotalAnonymized,
            TotalProcessing = Math.Max(metric.TotalProcessingCombined - metric.TotalSaved, 0),
            TotalLocked = Math.Max(metric.TotalAnonymizedCombined - metric.TotalAnonymized, 0),
            Total = metric.Total,
            TotalStartPages = metric.TotalStartPages,
            TotalRemovedPages = metric.TotalRemovedPages,
            TotalRemainingPages = metric.TotalRemainingPages,
            TotalOriginalDocuments = metric.TotalOriginalDocuments,
            TotalRemainingDocuments = metric.TotalRemainingDocuments,
            TotalDeduplicatedDocuments = metric.TotalDeduplicatedDocuments,
            TotalRemoved = metric.TotalRemovedDocuments,
            TotalPermanentlyDeletedDocuments = metric.TotalPermanentlyDeletedDocuments,
            TotalInvolvedUsers = metric.TotalInvolvedUsers
        };

    /// <summary>
    /// Applies the same derivation as MapMetric to a historical snapshot; the only difference is
    /// that the date comes from Date instead of MetricDate.
    /// </summary>
    private static DossierMetricViewModel MapSnapshot(GetDossierManagementInformationSnapshotResponseDto snapshot)
        => new()
        {
            Date = snapshot.Date,
            TotalInNew = snapshot.TotalInNew,
            TotalValidationReady = snapshot.TotalValidationReady,
            TotalSaved = snapshot.TotalSaved,
            TotalError = snapshot.TotalError,
            TotalFailure = snapshot.TotalFailure,
            TotalAnonymized = snapshot.TotalAnonymized,
            TotalProcessing = Math.Max(snapshot.TotalProcessingCombined - snapshot.TotalSaved, 0),
            TotalLocked = Math.Max(snapshot.TotalAnonymizedCombined - snapshot.TotalAnonymized, 0),
            Total = snapshot.Total,
            TotalStartPages = snapshot.TotalStartPages,
            TotalRemovedPages = snapshot.TotalRemovedPages,
            TotalRemainingPages = snapshot.TotalRemainingPages,
            TotalOriginalDocuments = snapshot.TotalOriginalDocuments,
            TotalRemainingDocuments = snapshot.TotalRemainingDocuments,
            TotalDeduplicatedDocuments = snapshot.TotalDeduplicatedDocuments,
            TotalRemoved = snapshot.TotalRemovedDocuments,
            TotalPermanentlyDeletedDocuments = snapshot.TotalPermanentlyDeletedDocuments,
            TotalInvolvedUsers = snapshot.TotalInvolvedUsers
        };
}
