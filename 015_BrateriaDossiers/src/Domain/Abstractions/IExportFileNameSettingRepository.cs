/*
 * Declares storage for a dossier's export file-name setting. Create and Update both return a
 * nullable Guid, and reads and deletes go by dossier id.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions
{
    public interface IExportFileNameSettingRepository
    {
        Task<Guid?> Create(ExportFileNameSetting exportFileNameSetting);
        Task<Guid?> Update(ExportFileNameSetting exportFileNameSetting);
        Task<ExportFileNameSetting> GetByDossierId(int dossierId);
        Task DeleteExportFileNameSettingsByDossierId(int dossierId);
    }
}
