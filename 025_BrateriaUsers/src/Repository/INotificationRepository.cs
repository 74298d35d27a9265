/*
 * Contract for user notifications: paged retrieval per user or per IdP user, creation, read-state
 * changes, and total and new counts. It also covers bulk deletion scoped to one user, which
 * returns a collection of ids.
 */
using Brateria.Users.DbModel;

namespace Brateria.Users.Repository;

public interface INotificationRepository
{
    /// <summary>
    /// Paging takes a page size and a page number as separate arguments.
    /// </summary>
    Task<IEnumerable<Notification>> GetNotificationsForUser(Guid userId, int PageSize, int PageNumber);
    Task<IEnumerable<Notification>> GetNotificationsForIdpUser(Guid idpUserId, int PageSize, int PageNumber);
    Task<Guid> CreateNotification(Notification notification);
    Task SetIsRead(Guid notificationId, bool isRead);
    Task<int> GetNewNotificationsForUser(Guid userId);
    Task<int> GetNumberOfNotificationsForUser(Guid userId);
    Task<int> GetNumberOfNotificationsForIdPUser(Guid idpUserId);
    Task<IReadOnlyCollection<Guid>> DeleteNotificationsForUser(IReadOnlyCollection<Guid> notificationIds, Guid userId);
}
