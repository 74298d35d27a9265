/*
 * Deletes notifications for a user by forwarding the body-bound DeleteNotificationsForUserCommand
 * to MediatR and returning its response.
 */
using MediatR;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;

namespace Brateria.DossierManager.Api.Controllers.Users.V1.Notification;

[Route("api/users/v1/notification")]
[ApiController]
public class NotificationCommandController
{
    private readonly ISender _sender;

    public NotificationCommandController(ISender sender)
    {
        _sender = sender;
    }

    /// <summary>
    /// The verbatim string spans several lines. The role list is split on commas and each name is
    /// trimmed, so line breaks and indentation never become part of a role name, and any one listed
    /// role grants access.
    /// </summary>
    [HttpDelete("delete")]
    [Authorize(Roles = @"
    IsGlobalAdmin, 
    IsIdpTenantAdmin, 
    IsTenantAdministrator, 
    IsTenantHandler, 
    IsTenantCoordinator, 
    IsReadOnly")]
    public async ValueTask<DeleteNotificationsForUserResponse> DeleteNotifications([FromBody] DeleteNotificationsForUserCommand command) => await _sender.Send(command);
}
