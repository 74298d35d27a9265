/*
 * Reads and updates a dossier's export file name setting, made up of a separator, name parts, a
 * JSON string, a prefix and a suffix.
 */
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;
using Brateria.Dossiers.Contracts.V1.ExportFileNameSetting.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Services;

public interface IExportFileNameSettingService
{
    Task<ExportFileNameSettingViewModel> GetByDossierId(int dossierId);
    Task UpdateExportFileNameSetting(int dossierId, FileNameSeparator separator, FileNameParts fileNameParts, string json, string prefix, string suffix);
}
