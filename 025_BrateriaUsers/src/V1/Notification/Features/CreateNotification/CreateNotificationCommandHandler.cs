/*
 * Creates one notification for a single user, optionally limited by role. The handler first checks
 * the command payload. When a role filter is present, it loads the target user, turns that user's
 * three tenant role flags into role names with GetRoleList, and stops if none of them match the
 * filter. Otherwise the shared creator maps the request DTO to a database notification, and the
 * repository stores it and returns its id.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.DbModel;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Notification.Features.CreateNotification;

/// <summary>
/// Handler to create a notification for a single user
/// </summary>
public class CreateNotificationCommandHandler : IRequestHandler<CreateNotificationCommand, CreateNotificationResponseDto>
{
    private readonly INotificationRepository _notificationRepository;
    private readonly IUserRepository _userRepository;
    private readonly ICreator<CreateNotificationRequestDto, DbModel.Notification> _creator;

    public CreateNotificationCommandHandler(INotificationRepository notificationRepository, IUserRepository userRepository, ICreator<CreateNotificationRequestDto, DbModel.Notification> creator)
    {
        _notificationRepository = notificationRepository;
        _userRepository = userRepository;
        _creator = creator;
    }

    /// <inheritdoc />
    public async Task<CreateNotificationResponseDto> Handle(CreateNotificationCommand request, CancellationToken cancellationToken)
    {
        // A missing payload is rejected before any repository call is made.
        if (request.Notification == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Notification));
        }

        // A null Roles list means no filter, so the user is not even loaded. An empty list behaves
        // differently: Any finds nothing, so no notification is made.
        if (request.Notification.Roles != null)
        {
            var user = await _userRepository.GetUserByIdAsync(request.Notification.UserId) ?? throw new KeyNotFoundException($"User with id {request.Notification.UserId} could not be found");
            var roles = GetRoleList(user);

            // Example: Roles ["IsTenantCoordinator"] against a user with only IsTenantHandler set
            // gives roles ["IsTenantHandler"]; there is no overlap, so nothing is stored.
            if (!request.Notification.Roles.Any(x => roles.Contains(x)))
            {
                // The response keeps Id at its default value, and nothing is stored.
                return new CreateNotificationResponseDto();
            }
        }

        var notification = await _creator.CreateAsync(request.Notification);
        var id = await _notificationRepository.CreateNotification(notification);

        return new CreateNotificationResponseDto { Id = id };
    }

    /// <summary>
    /// Role names are the flag property names, and List.Contains compares strings exactly, so the
    /// strings sent in Roles must match these names including case.
    /// </summary>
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
