/*
 * Reads and writes per-tenant master data lists (dossier and subset user statuses and tags)
 * through the scoped ISettingsDbContext. List queries filter by the tenant's external Guid through
 * the Tenant navigation, so callers never pass the internal integer key. Each write method saves
 * at once, so every call is its own unit of work.
 */
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Entities;
using Brateria.Settings.Persistence.Context;

namespace Brateria.Settings.Persistence.Repositories;

[ScopedLifetime]
internal sealed class MasterdataRepository(ISettingsDbContext context) : IMasterdataRepository
{
    private readonly ISettingsDbContext _context = context;

    public async Task<IReadOnlyCollection<DossierUserStatus>> GetDossierUserStatusesByExternalTenantIdAsync(Guid externalTenantId)
    {
        return await _context.DossierUserStatuses
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .ToListAsync();
    }

    public async Task<DossierUserStatus?> GetDossierUserStatusByIdAsync(Guid id)
    {
        // FindAsync returns an entity already tracked by this context without a database round
        // trip, and returns null when no row has that key.
        return await _context.DossierUserStatuses.FindAsync(id);
    }

    public async Task UpdateDossierUserStatus(DossierUserStatus dossierUserStatus)
    {
        // Update attaches the given instance and marks all its properties modified, so the whole
        // row is written even if only one field changed; a detached instance whose key matches no
        // row makes SaveChangesAsync fail.
        _context.DossierUserStatuses.Update(dossierUserStatus);

        await _context.SaveChangesAsync();
    }

    public async Task AddDossierUserStatus(DossierUserStatus dossierUserStatus)
    {
        await _context.DossierUserStatuses.AddAsync(dossierUserStatus);

        await _context.SaveChangesAsync();
    }

    public async Task<IReadOnlyCollection<DossierTag>> GetDossierTagsByExternalTenantIdAsync(Guid externalTenantId)
    {
        return await _context.DossierTags
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .ToListAsync();
    }

    public async Task<IReadOnlyCollection<SubsetUserStatus>> GetSubsetUserStatusesByExternalTenantIdAsync(Guid externalTenantId)
    {
        return await _context.SubsetUserStatuses
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .ToListAsync();
    }

    public async Task<IReadOnlyCollection<SubsetTag>> GetSubsetTagsByExternalTenantIdAsync(Guid externalTenantId)
    {
        return await _context.SubsetTags
            .Where(d => d.Tenant.ExternalId == externalTenantId)
            .ToListAsync();
    }

    public async Task DeleteUserStatus(Guid id)
    {
        // Only dossier user statuses are looked up here, so an id that belongs to a subset user
        // status is reported as not found.
        var dossierUserStatus = await _context.DossierUserStatuses.FindAsync(id)
            ?? throw new KeyNotFoundException($"Dossier user status with ID {id} not found.");

        _context.DossierUserStatuses.Remove(dossierUserStatus);

        await _context.SaveChangesAsync();
    }
}
