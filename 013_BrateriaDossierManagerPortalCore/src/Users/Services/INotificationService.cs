/*
 * Declares reading, counting and removing a user's notifications.
 */
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.Notification.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

public interface INotificationService
{
    /// <summary>
    /// Returns one page of items together with the total count, so callers can work out the number
    /// of pages.
    /// </summary>
    Task<(IReadOnlyCollection<NotificationViewModel> Notifications, int Total)> GetNotificationsForUserPaged(Guid userId, int pageNumber, int pageSize);
    Task<int> GetNumberOfNewNotificationsForUser(Guid userId);
    Task<DeleteNotificationsForUserResponse> MarkNotificationsAsRemoved(List<Guid> notificatieIds, Guid userId);
}
