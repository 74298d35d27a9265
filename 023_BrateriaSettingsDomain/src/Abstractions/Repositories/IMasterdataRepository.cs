/*
 * Contract for reading a tenant's tags and user statuses for dossiers and subsets, and for adding,
 * updating and deleting dossier user statuses. Lists are selected by the external tenant Guid, and
 * none of these methods takes a cancellation token.
 */
using Brateria.Settings.Domain.Entities;

namespace Brateria.Settings.Domain.Abstractions.Repositories;

public interface IMasterdataRepository
{
    // Dossier
    public Task<System.Collections.Generic.IReadOnlyCollection<DossierUserStatus>>
        GetDossierUserStatusesByExternalTenantIdAsync(System.Guid externalTenantId);

    public Task<DossierUserStatus?> GetDossierUserStatusByIdAsync(System.Guid id);
    public Task UpdateDossierUserStatus(DossierUserStatus dossierUserStatus);
    public Task AddDossierUserStatus(DossierUserStatus dossierUserStatus);

    public Task<System.Collections.Generic.IReadOnlyCollection<DossierTag>> GetDossierTagsByExternalTenantIdAsync(
        System.Guid externalTenantId);

    // Subset
    public Task<System.Collections.Generic.IReadOnlyCollection<SubsetUserStatus>>
        GetSubsetUserStatusesByExternalTenantIdAsync(System.Guid externalTenantId);

    public Task<System.Collections.Generic.IReadOnlyCollection<SubsetTag>> GetSubsetTagsByExternalTenantIdAsync(
        System.Guid externalTenantId);

    /// <summary>
    /// Takes only an id, with no status kind or tenant argument.
    /// </summary>
    public Task DeleteUserStatus(System.Guid id);
}
