using Brateria.DossierManager.Portal.ComponentLibrary.Dossiers;

namespace Brateria.DossierManager.Portal.Exports.Services;

/// <summary>
/// Exports the selected dossiers of the throughput overview, with the sections the options ask for.
/// </summary>
public interface IThroughputExportService
{
    Task ExportAsync(IReadOnlyCollection<DossierThroughputSelectionItem> dossiers, DossierManagementInformationOptions options);
}
