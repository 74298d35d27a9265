/*
 * Query asking how many notifications of one user are unread.
 */
using Brateria.Users.Contracts.V1.Notification.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Users.Contracts.V1.Notification.Query;

public record GetNumberOfUnreadNotificationsForUserQuery : IRequest<GetNumberOfUnreadNotificationsForUserResponseDto>
{
    /// <summary>
    /// A non-nullable Guid, so an absent userId binds as Guid.Empty, not null.
    /// </summary>
    [FromQuery(Name = "userId")]
    public Guid UserId { get; set; }
}
