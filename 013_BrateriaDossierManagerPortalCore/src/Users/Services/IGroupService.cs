/*
 * Declares group management for tenants: creating a group with four role flags, listing groups per
 * tenant or per dossier, changing roles and deleting.
 */
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.DossierManager.Portal.Core.Dossiers.ViewModels;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

public interface IGroupService
{
    /// <summary>
    /// Each group is tied to both a virtual tenant and an IdP tenant; the returned Guid is the key
    /// that UpdateGroupRoles and DeleteGroup take.
    /// </summary>
    Task<Guid> CreateGroup(
        string groupName,
        string externalGroupId,
        Guid virtualTenantId,
        Guid IdpTenantId,
        bool isTenantAdministrator,
        bool isTenantCoordinator,
        bool isTenantHandler,
        bool isReadOnly);

    Task<IEnumerable<GroupViewModel>> GetAllGroupsForTenant(Guid virtualTenantId, Guid IdpTenantId);

    Task UpdateGroupRoles(
        Guid groupId,
        bool isTenantAdministrator,
        bool isTenantCoordinator,
        bool isTenantHandler,
        bool isReadOnly);

    Task<IEnumerable<DossierGroupViewModel>> GetAllGroupsForDossier(int dossierId, Guid tenantId);

    Task DeleteGroup(Guid groupId);
}
