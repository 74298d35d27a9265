/*
 * User storage contract keyed by an external tenant Guid plus an external user Guid, or by the
 * external user Guid alone. Several lookups return a User with its dossiers attached. These can be
 * paged by a nullable page number and size, and filtered by a search term, status Guids and
 * deadline statuses.
 */
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;

namespace Brateria.Dossiers.Domain.Abstractions;

public interface IUserRepository
{
    Task<User> GetUserIncludingDossiers(Guid externalTenantId, Guid externalUserId, int? pageNumber = null, int? pageSize = null);
    Task<User> GetUserIncludingFilteredDossiers(
        Guid externalTenantId,
        Guid externalUserId,
        string searchTerm,
        List<Guid> statusIds,
        List<DeadlineStatus> selectedDeadlines = null,
        int? pageNumber = null,
        int? pageSize = null);
    Task<User> GetUserByExternalUserIdAsync(Guid externalTenantId, Guid externalUserId);
    Task<User> GetUserByExternalIdAsync(Guid externalUserId);
    Task<List<User>> GetUsersByExternalUserIdsAsync(Guid externalTenantId, IEnumerable<Guid> externalUserIds);
    Task<int> CreateUserAsync(User user);
    Task RemoveAllAssignedUsers(int dossierId);
    /// <summary>
    /// Takes the same filter parameters as GetUserIncludingFilteredDossiers but no paging
    /// arguments.
    /// </summary>
    Task<int> CountUserFilteredDossiers(
        Guid externalTenantId,
        Guid externalUserId,
        string searchTerm,
        List<Guid> statusIds,
        List<DeadlineStatus> selectedDeadlines);
}
