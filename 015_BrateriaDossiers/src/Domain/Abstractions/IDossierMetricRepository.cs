/*
 * Declares access to per-dossier metric records. They can be read singly, over a date range, or in
 * bulk keyed by dossier id, and there are calls that write the current metric.
 */
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Brateria.Dossiers.Domain.Abstractions
{
    public interface IDossierMetricRepository
    {
        Task<IEnumerable<MetricDossier>> GetAllMetricsByDossierId(int dossierId);
        /// <summary>
        /// IsMonthly and IsWeekly are separate flags passed together with a start date, as in the
        /// range query below.
        /// </summary>
        Task<MetricDossier> GetMetricByDossierId(int dossierId, DateOnly startDate, bool IsMonthly,bool IsWeekly);
        Task<IEnumerable<MetricDossier>> GetMetricsByDossierIdRange(int dossierId, DateOnly startDate, DateOnly endDate, bool IsMonthly, bool IsWeekly);
        /// <summary>
        /// Bulk reads return dictionaries keyed by dossier id. The date bounds are nullable and
        /// default to null.
        /// </summary>
        Task<IReadOnlyDictionary<int, MetricDossier>> GetLatestMetricsByDossierIds(IEnumerable<int> dossierIds, DateOnly? startDate = null, DateOnly? endDate = null);
        Task<IReadOnlyDictionary<int, IReadOnlyCollection<MetricDossier>>> GetMetricsByDossierIds(IEnumerable<int> dossierIds, DateOnly? startDate = null, DateOnly? endDate = null);
        Task<IReadOnlyDictionary<int, MetricDossier>> GetCurrentMetricsByDossierIds(IEnumerable<int> dossierIds);
        Task SetMetrics();

        /// <summary>
        /// Returns a contracts-layer DTO rather than a MetricDossier entity.
        /// </summary>
        Task<GetMetricResponseDto> GetCurrentMetricByDossierId(int dossierId);

        Task UpsertCurrentMetricByDossierId(int dossierId, DateOnly dateOnly);
    }
}
