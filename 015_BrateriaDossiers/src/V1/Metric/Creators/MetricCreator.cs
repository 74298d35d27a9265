/*
 * Copies a dossier metric's date and every counter shown into the response DTO, one to one under
 * the same property name, with no arithmetic, rounding or validation. The status, page, document
 * and involved-user totals are therefore exactly as consistent as the stored entity.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Metric.Creators;

[ScopedLifetime]
internal sealed class MetricCreator : ICreator<MetricDossier, GetMetricResponseDto>
{
    public ValueTask<GetMetricResponseDto> CreateAsync(MetricDossier source)
    {
        // Nothing copies fields automatically, so a property added to the entity or the DTO needs
        // its own line here; a DTO property without a line keeps its default value.
        return ValueTask.FromResult(new GetMetricResponseDto
        {
            Date = source.Date,
            Total = source.Total,
            TotalInNew = source.TotalInNew,
            TotalProcessing = source.TotalProcessing,
            TotalValidationReady = source.TotalValidationReady,
            TotalValidating = source.TotalValidating,
            TotalSaved = source.TotalSaved,
            TotalFinalizing = source.TotalFinalizing,
            TotalAnonymized = source.TotalAnonymized,
            TotalError = source.TotalError,
            TotalFailure = source.TotalFailure,
            TotalQueued = source.TotalQueued,
            TotalSaving = source.TotalSaving,
            TotalSubsets = source.TotalSubsets,
            TotalLocked = source.TotalLocked,
            TotalRemoved = source.TotalRemoved,
            TotalStartPages = source.TotalStartPages,
            TotalRemovedPages = source.TotalRemovedPages,
            TotalRemainingPages = source.TotalRemainingPages,
            TotalOriginalDocuments = source.TotalOriginalDocuments,
            TotalRemainingDocuments = source.TotalRemainingDocuments,
            TotalDeduplicatedDocuments = source.TotalDeduplicatedDocuments,
            TotalPermanentlyDeletedDocuments = source.TotalPermanentlyDeletedDocuments,
            TotalInvolvedUsers = source.TotalInvolvedUsers
        });
    }
}
