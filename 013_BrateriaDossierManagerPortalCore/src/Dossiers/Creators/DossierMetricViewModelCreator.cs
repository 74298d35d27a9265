/*
 * Copies a metric response field by field into a dossier metric view model and returns it in an
 * already completed ValueTask, with no awaiting. The page, document and user counters at the end
 * are read by property name through reflection. A response type that lacks one of them still maps,
 * with that counter set to 0.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Creators;

/// <inheritdoc />
[ScopedLifetime]
internal sealed class DossierMetricViewModelCreator : ICreator<GetMetricResponseDto, DossierMetricViewModel>
{
    /// <inheritdoc />
    public ValueTask<DossierMetricViewModel> CreateAsync(GetMetricResponseDto source)
    {
        return ValueTask.FromResult(new DossierMetricViewModel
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
            TotalSubsets = source.TotalSubsets,
            TotalLocked = source.TotalLocked,
            TotalRemoved = source.TotalRemoved,
            TotalSaving = source.TotalSaving,
            TotalStartPages = GetOptionalInt(source, "TotalStartPages"),
            TotalRemovedPages = GetOptionalInt(source, "TotalRemovedPages"),
            TotalRemainingPages = GetOptionalInt(source, "TotalRemainingPages"),
            TotalOriginalDocuments = GetOptionalInt(source, "TotalOriginalDocuments"),
            TotalRemainingDocuments = GetOptionalInt(source, "TotalRemainingDocuments"),
            TotalDeduplicatedDocuments = GetOptionalInt(source, "TotalDeduplicatedDocuments"),
            TotalPermanentlyDeletedDocuments = GetOptionalInt(source, "TotalPermanentlyDeletedDocuments"),
            TotalInvolvedUsers = GetOptionalInt(source, "TotalInvolvedUsers")
        });
    }

    /// <summary>
    /// Looks up a public property by its exact, case-sensitive name on the runtime type of source.
    /// It returns the value only when that value is an int, so a missing property, a null value, or
    /// a value of another type such as long all yield 0.
    /// </summary>
    private static int GetOptionalInt(GetMetricResponseDto source, string propertyName)
    {
        var value = source.GetType().GetProperty(propertyName)?.GetValue(source);
        // A nullable int that holds a value boxes to int and matches here, so 12 stays 12, while a
        // null one gives 0.
        return value is int intValue ? intValue : 0;
    }
}
