/*
 * Declares access to Group entities, mainly by external group id, with or without their dossiers.
 * It also covers creation, listing per dossier, bulk lookup by external ids and deletion.
 */
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IGroupRepository
{
    /// <summary>
    /// Like GetGroupIncludingDossiers, but it also takes a search term and status ids.
    /// </summary>
    Task<Group> GetGroupIncludingFilteredDossiers(Guid externalGroupId, Guid externalTenantId, string searchTerm, List<Guid> statusIds);
    Task<Group> GetGroupIncludingDossiers(Guid externalGroupId, Guid externalTenantId);
    Task<Group> GetGroupByExternalGroupId(Guid externalGroupId);

    Task<int> CreateGroupAsync(Group group);
    Task<List<Group>> GetAllGroupsByDossierId(int dossierId);
    Task<List<Group>> GetGroupsByExternalGroupIdsAsync(IEnumerable<Guid> groupExternalIds);
    Task DeleteGroup(Guid externalGroupId);
    Task DeleteGroupsByDossierId(int dossierId);
}
