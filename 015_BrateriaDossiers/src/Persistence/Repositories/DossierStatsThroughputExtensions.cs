using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Domain.Models;

namespace Brateria.Dossiers.Persistence.Repositories;

internal static class DossierStatsThroughputExtensions
{
    /// <summary>
    /// The throughput entry of a removed dossier from its stats row, its status history rows and its
    /// latest metric snapshot. The rows are put in ascending start order, so the last one gives the
    /// current status; creation time falls back to the first status start.
    /// </summary>
    internal static DossierThroughputDetails ToThroughputDetails(
        this DossierStats dossier,
        IReadOnlyDictionary<int, MetricDossier> latestMetricsByDossierId,
        IReadOnlyDictionary<int, IReadOnlyCollection<DossierThroughputStatusHistoryRow>> statusRowsByDossierId)
    {
        var statusRows = (statusRowsByDossierId.GetValueOrDefault(dossier.DossierId) ?? [])
            .OrderBy(row => row.Start)
            .ToList();
        var metric = latestMetricsByDossierId.GetValueOrDefault(dossier.DossierId);

        return new DossierThroughputDetails
        {
            DossierNumber = dossier.DossierId,
            DossierName = dossier.Name,
            CreatedAtUtc = dossier.CreatedAtUtc ?? statusRows.FirstOrDefault()?.Start,
            Deadline = dossier.Deadline,
            PlannedRemovalDate = null,
            CurrentStatusKey = statusRows.LastOrDefault()?.StatusKey,
            IsRemoved = true,
            MetricSnapshot = metric,
            MetricSnapshots = metric is null ? [] : [metric],
            StatusRows = statusRows
        };
    }
}
