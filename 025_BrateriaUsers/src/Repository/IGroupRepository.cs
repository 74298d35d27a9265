/*
 * Contract for persisting and querying groups. It covers creating and deleting groups and updating
 * their tenant role flags. Groups can be looked up by id, by external id within a tenant, by IdP
 * tenant or by virtual tenant, and a group's users can be listed.
 */
using Brateria.Users.DbModel;
using System.Threading.Tasks;

namespace Brateria.Users.Repository;

public interface IGroupRepository
{
    Task<Guid> CreateGroup(Group group);
    Task UpdateGroup(Guid groupId, bool? IsTenantAdministrator, bool? IsTenantCoordinator, bool? IsTenantHandler, bool? isReadOnly);
    Task<IEnumerable<Group>> GetGroupsByTenantId(Guid idpTenantId);
    Task<List<Group>> GetGroups(string externalId, Guid tenantId);
    Task<IEnumerable<Group>> GetGroupsByVirtualTenantId(Guid virtualTenantId,Guid idpTenantId);
    Task<Group> GetGroupByVirtualTenant(string externalId, Guid tenantId);
    Task<List<User>> GetUsersByGroup(string externalId, Guid virtualTenantId);

    Task DeleteGroup(Guid groupId);

    Task<Group> GetGroupById(Guid groupId);
}
