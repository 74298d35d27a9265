/*
 * Stores, changes, reads and deletes export file name settings through the injected dossiers
 * database context. Create and update save at once, reads find a setting by dossier id, and the
 * dossier-wide delete runs straight in the database.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class ExportFileNameSettingRepository(IDossiersDbContext dossierDbContext) : IExportFileNameSettingRepository
{
    private readonly IDossiersDbContext _dossierDbContext = dossierDbContext;

    /// <summary>
    /// The id is assigned on saving when the setting comes without one.
    /// </summary>
    public async Task<Guid?> Create(ExportFileNameSetting exportFileNameSetting)
    {
        _dossierDbContext.ExportFileNameSettings.Add(exportFileNameSetting);
        // SaveChangesAsync returns the number of rows written, and a count of zero makes Create
        // return null instead of the id.
        var written = await _dossierDbContext.SaveChangesAsync();

        return written > 0 ? exportFileNameSetting.Id : null;
    }

    /// <summary>
    /// Overwrites the stored setting with the same id; returns null when no setting has that id.
    /// </summary>
    public async Task<Guid?> Update(ExportFileNameSetting exportFileNameSetting)
    {
        // SingleOrDefaultAsync throws if more than one row has this id. The loaded entity is
        // tracked, so the assignments below are what gets saved.
        var stored = await _dossierDbContext.ExportFileNameSettings
            .SingleOrDefaultAsync(s => s.Id == exportFileNameSetting.Id);

        if (stored == null)
        {
            return null;
        }

        stored.DossierId = exportFileNameSetting.DossierId;
        stored.Separator = exportFileNameSetting.Separator;
        stored.PartsMapping = exportFileNameSetting.PartsMapping;
        stored.Prefix = exportFileNameSetting.Prefix;
        stored.Suffix = exportFileNameSetting.Suffix;
        stored.TemplateMappingJson = exportFileNameSetting.TemplateMappingJson;

        // The written count is ignored here, so an update whose values equal the stored ones still
        // returns the id.
        await _dossierDbContext.SaveChangesAsync();

        return stored.Id;
    }

    /// <summary>
    /// Returns null when the dossier has no setting.
    /// </summary>
    public async Task<ExportFileNameSetting> GetByDossierId(int dossierId)
    {
        // The query has no ordering, so if a dossier has several settings, the row returned is
        // whichever the database gives first.
        return await _dossierDbContext.ExportFileNameSettings
            .FirstOrDefaultAsync(s => s.DossierId == dossierId);
    }

    public async Task DeleteExportFileNameSettingsByDossierId(int dossierId)
    {
        // ExecuteDeleteAsync deletes in the database without loading or tracking rows, so no
        // SaveChangesAsync is needed. A dossier with no settings is not an error.
        await _dossierDbContext.ExportFileNameSettings
            .Where(s => s.DossierId == dossierId)
            .ExecuteDeleteAsync();
    }
}
