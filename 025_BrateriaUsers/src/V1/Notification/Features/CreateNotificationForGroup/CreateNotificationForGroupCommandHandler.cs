/*
 * Fans one notification request out to the members of a group. The handler loads the group by id
 * and fetches its users by the group's ExternalId and VirtualTenantId. For each user it optionally
 * applies a role filter, in which the group's role flags are merged into the user's own flags.
 * Each user that passes gets a fresh request DTO carrying the shared message, type and time stamp;
 * the creator maps it and the repository stores it, one user at a time. Nothing is returned, not
 * even a count of the notifications made.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.DbModel;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Notification.Features.CreateNotificationForGroup;

/// <summary>
/// Handler to create a notification for every user in a group
/// </summary>
public class CreateNotificationForGroupCommandHandler : IRequestHandler<CreateNotificationForGroupCommand>
{
    private readonly INotificationRepository _notificationRepository;
    private readonly IUserRepository _userRepository;
    private readonly IGroupRepository _groupRepository;
    private readonly ICreator<CreateNotificationRequestDto, DbModel.Notification> _creator;

    public CreateNotificationForGroupCommandHandler(INotificationRepository notificationRepository, IGroupRepository groupRepository, IUserRepository userRepository, ICreator<CreateNotificationRequestDto, DbModel.Notification> creator)
    {
        _notificationRepository = notificationRepository;
        _userRepository = userRepository;
        _groupRepository = groupRepository;
        _creator = creator;
    }

    /// <inheritdoc />
    public async Task Handle(CreateNotificationForGroupCommand request, CancellationToken cancellationToken)
    {
        if (request.Notification == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Notification));
        }

        // A missing group throws KeyNotFoundException before any user is read or any notification
        // is stored.
        var groupResult = await _groupRepository.GetGroupById(request.Notification.GroupId);
        var group = groupResult ?? throw new KeyNotFoundException($"Group with id {request.Notification.GroupId} could not be found");

        var userResult = await _groupRepository.GetUsersByGroup(group.ExternalId, group.VirtualTenantId);

        // An empty member list ends the handler with nothing stored.
        foreach (var user in userResult)
        {
            if (request.Notification.Roles != null)
            {
                // The OR merges the group's roles into the user object in memory, so a user gets a
                // role from either source. For example, a user with IsTenantHandler false in a
                // group with IsTenantHandler true yields "IsTenantHandler" in the list. The merge
                // happens only when a filter is present.
                user.IsTenantHandler |= group.IsTenantHandler;
                user.IsTenantCoordinator |= group.IsTenantCoordinator;
                user.IsTenantAdministrator |= group.IsTenantAdministrator;

                var roles = GetRoleList(user);

                // The same rule applies as in the single-user case: a null Roles list skips the
                // filter, and an empty Roles list skips every user.
                if (!request.Notification.Roles.Any(x => roles.Contains(x)))
                {
                    continue;
                }
            }

            // Only these four fields are set, so Roles stays unset on the per-user request, and
            // the creator does not filter again.
            var notificationRequest = new CreateNotificationRequestDto()
            {
                UserId = user.Id,
                Message = request.Notification.Message,
                Type = request.Notification.Type,
                TimeStamp = request.Notification.TimeStamp,
            };
            // The calls are awaited in sequence, so notifications are created one by one in the
            // order of the member list.
            var notification = await _creator.CreateAsync(notificationRequest);
            await _notificationRepository.CreateNotification(notification);
        }
    }

    private static List<string> GetRoleList(DbModel.User user)
    {
        var roleList = new List<string>();

        if (user.IsTenantHandler)
        {
            roleList.Add("IsTenantHandler");
        }

        if (user.IsTenantCoordinator)
        {
            roleList.Add("IsTenantCoordinator");
        }

        if (user.IsTenantAdministrator)
        {
            roleList.Add("IsTenantAdministrator");
        }

        return roleList;
    }
}
