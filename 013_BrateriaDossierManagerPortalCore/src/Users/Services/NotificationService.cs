/*
 * Wraps the notification endpoints of the users API. Each method builds a query or command, sends
 * it through the downstream API handler to a path under the shared notification base path, and
 * turns the reply into portal values. Notification DTOs become view models through the injected
 * creator, one at a time. The two reads turn a null reply into an empty page or a zero count. The
 * removal passes the handler's reply back unchanged.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Handlers;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Query;

namespace Brateria.DossierManager.Portal.Core.Users.Services;

/// <inheritdoc cref="INotificationService"/>
[ScopedLifetime]
internal sealed class NotificationService : INotificationService
{
    private readonly IDownstreamApiHandler _downstreamApi;
    private readonly ICreator<GetNotificationResponseDto, NotificationViewModel> _notificationCreator;
    /// <summary>
    /// Root of every route here; the other methods append a segment, e.g. "/unRead" gives
    /// api/users/v1/notification/unRead.
    /// </summary>
    private readonly string _basePath = "api/users/v1/notification";

    /// <summary>
    /// The contructor
    /// </summary>
    /// <param name="downstreamApi"></param>
    /// <param name="notificationCreator"></param>
    public NotificationService(IDownstreamApiHandler downstreamApi, ICreator<GetNotificationResponseDto, NotificationViewModel> notificationCreator)
    {
        _downstreamApi = downstreamApi;
        _notificationCreator = notificationCreator;
    }

    /// <summary>
    /// Gets all notifications for the user in a paginated approach
    /// </summary>
    /// <param name="userId"></param>
    /// <param name="pageNumber"></param>
    /// <param name="pageSize"></param>
    /// <returns></returns>
    public async Task<(IReadOnlyCollection<NotificationViewModel> Notifications, int Total)> GetNotificationsForUserPaged(Guid userId, int pageNumber, int pageSize)
    {
        // The paged list uses the base path itself, with no extra segment.
        var getNotificationsApiPath = _basePath;

        var getNotificationsQuery = new GetNotificationsForUserQuery
        {
            UserId = userId,
            PageNumber = pageNumber,
            PageSize = pageSize
        };

        // Page number and size are forwarded as given; no check or clamping is done here.
        var response = await _downstreamApi.GetAsync<GetNotificationsForUserQuery, GetNotificationsResult>(getNotificationsQuery, getNotificationsApiPath);

        var result = new List<NotificationViewModel>();

        if (response is not null)
        {
            // Each DTO is awaited in turn, so the view models keep the order the API returned.
            foreach (var responseNotification in response.Notifications)
            {
                result.Add(await _notificationCreator.CreateAsync(responseNotification));
            }

            // Total comes from the API, not from result.Count, so it can exceed the page size,
            // e.g. 10 items shown out of 57.
            return (result, response.Total);
        }

        // A null reply is reported as an empty page with a total of zero, the same as a user with
        // no notifications.
        return ([], 0);
    }

    /// <summary>
    /// Gets the number of all unread notifications for the user
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public async Task<int> GetNumberOfNewNotificationsForUser(Guid userId)
    {
        var getUnReadNotificationsApiPath = _basePath + "/unRead";

        var getNotificationsQuery = new GetNumberOfUnreadNotificationsForUserQuery
        {
            UserId = userId,
        };

        var response = await _downstreamApi.GetAsync<GetNumberOfUnreadNotificationsForUserQuery, GetNumberOfUnreadNotificationsForUserResponseDto>(getNotificationsQuery, getUnReadNotificationsApiPath);

        if (response is not null)
        {
            return response.Total;
        }

        // A null reply yields a count of zero rather than an error.
        return 0;
    }

    /// <summary>
    /// Marks notifications as removed
    /// </summary>
    /// <param name="notificatieIds"></param>
    /// <param name="userId"></param>
    /// <returns></returns>
    public async Task<DeleteNotificationsForUserResponse> MarkNotificationsAsRemoved(List<Guid> notificatieIds, Guid userId)
    {
        var deleteNotificationApiPath = _basePath + "/delete";

        var deleteNotificationCommand = new DeleteNotificationsForUserCommand()
        {
            UserId = userId,
            NotificationIds = notificatieIds
        };

        // The ids and the user id go in the command of a DELETE to the /delete path, and the reply
        // is returned without a null check.
        var response = await _downstreamApi.DeleteAsync<DeleteNotificationsForUserCommand, DeleteNotificationsForUserResponse>(deleteNotificationCommand, deleteNotificationApiPath);

        return response;
    }
}
