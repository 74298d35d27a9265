/*
 * Turns the response to a started export into a view model holding the export id and a translated
 * status. It uses the same injected status mapping as the portal status creator, so both views
 * report statuses alike.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Dto;
using Brateria.DossierManager.Portal.Contracts.V1.Exports.Enums;
using Brateria.DossierManager.Portal.Core.Exports.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Exports.Creators;

[ScopedLifetime]
internal sealed class TrackedDossierExportStartResponseViewModelCreator : ICreator<TrackedDossierExportStartResponseDto, TrackedDossierExportStartResponseViewModel>
{
    private readonly ICreator<TrackedDossierExportStatus, TrackedDossierExportStatusViewModel> _statusCreator;

    public TrackedDossierExportStartResponseViewModelCreator(ICreator<TrackedDossierExportStatus, TrackedDossierExportStatusViewModel> statusCreator)
    {
        _statusCreator = statusCreator;
    }

    /// <summary>
    /// The status mapping is awaited inside the initializer. If it throws, as the shown mapping
    /// does for unknown values, no view model is returned.
    /// </summary>
    public async ValueTask<TrackedDossierExportStartResponseViewModel> CreateAsync(TrackedDossierExportStartResponseDto source)
    {
        return new TrackedDossierExportStartResponseViewModel
        {
            ExportId = source.ExportId,
            Status = await _statusCreator.CreateAsync(source.Status)
        };
    }
}
