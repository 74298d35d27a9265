/*
 * Declares storage for dossier exports: creating one, fetching one by id with or without a tenant
 * id, a parameterless update, and deleting per dossier.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IDossierExportRepository
{
    Task CreateAsync(DossierExport dossierExport);
    Task<DossierExport> GetByIdAsync(Guid exportId);
    Task<DossierExport> GetByIdForTenantAsync(Guid externalTenantId, Guid exportId);
    Task UpdateAsync();

    Task DeleteExportByDossierId(int dossierId);
}
