/*
 * Deletes a chosen set of notifications for the signed-in user. The handler requires the id list
 * and then reads the caller's claims. It refuses unless the claims carry an external user id equal
 * to the UserId in the command. The repository delete is then scoped to that id, and the ids the
 * repository reports as deleted are returned unchanged.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using Brateria.Users.Contracts.V1.Notification.Command;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Notification.Features.DeleteNotificationsForUser;

/// <summary>
/// Handler to process the request to delete the Notifications for a user
/// </summary>
public class DeleteNotificationsForUserCommandHandler : IRequestHandler<DeleteNotificationsForUserCommand, DeleteNotificationsForUserResponse>
{
    private readonly INotificationRepository _repository;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public DeleteNotificationsForUserCommandHandler(INotificationRepository repository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    /// <inheritdoc />
    public async Task<DeleteNotificationsForUserResponse> Handle(DeleteNotificationsForUserCommand request, CancellationToken cancellationToken)
    {
        // A null id list is rejected before any claims are read.
        if (request.NotificationIds == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.NotificationIds));
        }

        var user = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Both checks throw the same exception and message, so a missing claim and a different
        // user look the same to the caller.
        if (user.UserExternalId == null)
        {
            throw new UnauthorizedAccessException("user Mismatch");
        }

        if (request.UserId != user.UserExternalId.Value)
        {
            throw new UnauthorizedAccessException("user Mismatch");
        }

        // The claim value is passed on rather than request.UserId; after the check above, the two
        // are equal.
        var notificationsResult = await _repository.DeleteNotificationsForUser(request.NotificationIds, user.UserExternalId.Value);

        return new DeleteNotificationsForUserResponse()
        {
            DeletedNotificationIds = notificationsResult,
        };
    }
}
