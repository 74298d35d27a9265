/*
 * Stores and reads dossier export records through the shared dossiers context. Both getters also
 * load the related Tenant and Dossier. CreateAsync and UpdateAsync save at once, and UpdateAsync
 * writes back changes made to an export loaded by either getter.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Persistence.Context;

namespace Brateria.Dossiers.Persistence.Repositories;

[ScopedLifetime]
internal sealed class DossierExportRepository(IDossiersDbContext dossiersDbContext) : IDossierExportRepository
{
    private readonly IDossiersDbContext _dossiersDbContext = dossiersDbContext;

    public async Task CreateAsync(DossierExport dossierExport)
    {
        _dossiersDbContext.DossierExports.Add(dossierExport);
        await _dossiersDbContext.SaveChangesAsync();
    }

    /// <summary>
    /// Returns null when no export has this Id.
    /// </summary>
    public async Task<DossierExport> GetByIdAsync(Guid exportId)
        => await _dossiersDbContext.DossierExports
            .Include(e => e.Tenant)
            .Include(e => e.Dossier)
            .FirstOrDefaultAsync(e => e.Id == exportId);

    /// <summary>
    /// Matches on the tenant's ExternalId, so an export owned by another tenant yields null.
    /// </summary>
    public async Task<DossierExport> GetByIdForTenantAsync(Guid externalTenantId, Guid exportId)
        => await _dossiersDbContext.DossierExports
            .Include(e => e.Tenant)
            .Include(e => e.Dossier)
            .FirstOrDefaultAsync(e => e.Id == exportId && e.Tenant.ExternalId == externalTenantId);

    public async Task UpdateAsync()
    {
        await _dossiersDbContext.SaveChangesAsync();
    }
    public async Task DeleteExportByDossierId(int dossierId)
    {
        // ExecuteDeleteAsync runs directly in the database without loading entities; the save
        // after it only flushes other pending changes.
        await _dossiersDbContext.DossierExports.Where(e => e.DossierId == dossierId).ExecuteDeleteAsync();
        await _dossiersDbContext.SaveChangesAsync();
    }
}
