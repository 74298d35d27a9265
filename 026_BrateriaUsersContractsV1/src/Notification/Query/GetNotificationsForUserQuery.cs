/*
 * Paged query for a user's notifications, answered with one page plus the page count and the
 * total.
 */
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.Notification.Query;

public record GetNotificationsForUserQuery : IRequest<GetNotificationsResult>
{
    [FromQuery(Name = "userId")]
    public Guid UserId { get; set; }

    /// <summary>
    /// Plain ints, so an absent pageNumber or pageSize binds as 0.
    /// </summary>
    [FromQuery(Name = "pageNumber")]
    public int PageNumber { get; set; }

    [FromQuery(Name = "pageSize")]
    public int PageSize { get; set; }
}
