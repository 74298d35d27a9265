/*
 * Translates the contract's export status enum into the view model's status enum for the other
 * export creators.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Creators;

[ScopedLifetime]
internal sealed class TrackedDossierExportStatusViewModelCreator : ICreator<TrackedDossierExportStatus, TrackedDossierExportStatusViewModel>
{
    public ValueTask<TrackedDossierExportStatusViewModel> CreateAsync(TrackedDossierExportStatus source)
    {
        // Each of the four contract statuses maps to the view value of the same name. Any other
        // value, such as an integer cast into the enum, throws NotSupportedException instead of
        // defaulting.
        var result = source switch
        {
            TrackedDossierExportStatus.Queued => TrackedDossierExportStatusViewModel.Queued,
            TrackedDossierExportStatus.InProgress => TrackedDossierExportStatusViewModel.InProgress,
            TrackedDossierExportStatus.Completed => TrackedDossierExportStatusViewModel.Completed,
            TrackedDossierExportStatus.Failed => TrackedDossierExportStatusViewModel.Failed,
            _ => throw new NotSupportedException($"{nameof(TrackedDossierExportStatus)} {source} is unknown"),
        };

        // The result is already computed, so FromResult completes at once.
        return ValueTask.FromResult(result);
    }
}
