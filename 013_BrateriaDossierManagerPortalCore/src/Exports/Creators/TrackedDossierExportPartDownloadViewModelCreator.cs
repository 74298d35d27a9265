/*
 * Copies a part download DTO's id, file name and URL into its view model, finishing synchronously
 * because nothing is awaited.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Creators;

[ScopedLifetime]
internal sealed class TrackedDossierExportPartDownloadViewModelCreator : ICreator<TrackedDossierExportPartDownloadDto, TrackedDossierExportPartDownloadViewModel>
{
    public ValueTask<TrackedDossierExportPartDownloadViewModel> CreateAsync(TrackedDossierExportPartDownloadDto source)
    {
        // Wraps the finished object directly in a ValueTask, so no Task is allocated.
        return new ValueTask<TrackedDossierExportPartDownloadViewModel>(new TrackedDossierExportPartDownloadViewModel
        {
            PartId = source.PartId,
            FileName = source.FileName,
            Url = source.Url
        });
    }
}
