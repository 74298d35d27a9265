/*
 * Creates tenants, seeds each new tenant with its default dossier and subset user statuses, and
 * looks tenants up by internal id or external Guid. Creation saves twice: the first save gives the
 * tenant its store-generated integer Id, which the seeding helpers copy into every status row
 * before the second save. The seeding helpers only stage entities in the shared context and leave
 * saving to the caller. Both lookups throw instead of returning null when no tenant matches.
 */
using System.Data;
using Microsoft.EntityFrameworkCore;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Settings.Domain.Abstractions.Repositories;
using Brateria.Settings.Domain.Constants;
using Brateria.Settings.Domain.Entities;
using Brateria.Settings.Persistence.Context;

namespace Brateria.Settings.Persistence.Repositories;

[ScopedLifetime]
internal sealed class TenantRepository(ISettingsDbContext context) : ITenantRepository
{
    private readonly ISettingsDbContext _context = context;

    public async Task<int> CreateTenantAsync(Tenant tenant)
    {
        _context.Tenants.Add(tenant);

        // This save must come before seeding, because tenant.Id is filled from the store only on
        // save; seeding first would stamp the status rows with the default 0 instead of the real
        // key.
        await _context.SaveChangesAsync();

        AddInitialDossierUserStatussesForTenant(tenant.Id);
        AddInitialSubsetUserStatussesForTenant(tenant.Id);

        // Persists the eleven seeded status rows (six dossier, five subset) in one save, separate
        // from the tenant insert.
        await _context.SaveChangesAsync();

        return tenant.Id;
    }

    public async Task<Tenant> FindByExternalIdAsync(Guid externalTenantId, CancellationToken ct = default)
    {
        var dbEntity = await _context.Tenants.FirstOrDefaultAsync(t => t.ExternalId == externalTenantId, ct);
        // A missing tenant raises DBConcurrencyException rather than returning null, so callers
        // can treat the result as non-null.
        return dbEntity ?? throw new DBConcurrencyException($"Tenant with external Id does not exist, this error should not occur");
    }

    private void AddInitialDossierUserStatussesForTenant(int tenantId)
    {
        // The system rows, first and last, take fixed keys from SystemSettingsConstants that every
        // tenant shares, while the editable rows get a fresh Guid each time, so their keys differ
        // between tenants.
        _context.DossierUserStatuses.Add(new DossierUserStatus { TenantId = tenantId, IsSystem = true, IsActive = true, WithDate = false, Key = SystemSettingsConstants.DossierUserStatusNew, Value = "Nieuw", DisplayType = DisplayType.New });
        _context.DossierUserStatuses.Add(new DossierUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, WithDate = false, Key = Guid.NewGuid(), Value = "In bewerking", DisplayType = DisplayType.InProgress });
        // Only the two rows with DisplayType ObjectionDeadline and AppealDeadlline set WithDate to
        // true.
        _context.DossierUserStatuses.Add(new DossierUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, WithDate = true, Key = Guid.NewGuid(), Value = "Bezwaartermijn", DisplayType = DisplayType.ObjectionDeadline });
        _context.DossierUserStatuses.Add(new DossierUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, WithDate = true, Key = Guid.NewGuid(), Value = "Beroepstermijn", DisplayType = DisplayType.AppealDeadlline });
        _context.DossierUserStatuses.Add(new DossierUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, WithDate = false, Key = Guid.NewGuid(), Value = "Concept", DisplayType = DisplayType.Concept });
        _context.DossierUserStatuses.Add(new DossierUserStatus { TenantId = tenantId, IsSystem = true, IsActive = true, WithDate = false, Key = SystemSettingsConstants.DossierUserStatusCompleted, Value = "Afgerond", DisplayType = DisplayType.Completed });
    }

    private void AddInitialSubsetUserStatussesForTenant(int tenantId)
    {
        // Subset statuses follow the dossier pattern with five rows and system keys on the first
        // and last, but carry no WithDate or DisplayType.
        _context.SubsetUserStatuses.Add(new SubsetUserStatus { TenantId = tenantId, IsSystem = true, IsActive = true, Key = SystemSettingsConstants.SubsetUserStatusNew, Value = "Nieuw" });
        _context.SubsetUserStatuses.Add(new SubsetUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, Key = Guid.NewGuid(), Value = "In bewerking" });
        _context.SubsetUserStatuses.Add(new SubsetUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, Key = Guid.NewGuid(), Value = "Concept" });
        _context.SubsetUserStatuses.Add(new SubsetUserStatus { TenantId = tenantId, IsSystem = false, IsActive = true, Key = Guid.NewGuid(), Value = "On hold" });
        _context.SubsetUserStatuses.Add(new SubsetUserStatus { TenantId = tenantId, IsSystem = true, IsActive = true, Key = SystemSettingsConstants.SubsetUserStatusCompleted, Value = "Gereed" });
    }

    public async Task<Tenant> GetByIdAsync(int tenantId)
    {
        // Unlike FindByExternalIdAsync, a missing tenant here raises KeyNotFoundException, and the
        // query takes no cancellation token.
        return await _context.Tenants.FirstOrDefaultAsync(t => t.Id == tenantId)
            ?? throw new KeyNotFoundException($"Tenant with ID {tenantId} not found.");
    }
}
