/*
 * Returns a user's notifications and the count of unread ones. Each action binds its query from
 * the query string and passes it to MediatR.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Query;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.Notification;

[Route("api/users/v1/notification")]
[ApiController]
public class NotificationQueryController
{
    private readonly ISender _sender;

    public NotificationQueryController(ISender sender)
    {
        _sender = sender;
    }

    [HttpGet]
    public async ValueTask<GetNotificationsResult> GetAll([FromQuery] GetNotificationsForUserQuery query) => await _sender.Send(query);

    /// <summary>
    /// ASP.NET Core routing matches the unRead segment case-insensitively, so a request to /unread
    /// also reaches this action.
    /// </summary>
    [HttpGet("unRead")]
    public async ValueTask<GetNumberOfUnreadNotificationsForUserResponseDto> GetNumberOfNewNotifications([FromQuery] GetNumberOfUnreadNotificationsForUserQuery query) =>
        await _sender.Send(query);
}
