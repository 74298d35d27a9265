/*
 * Returns how many notifications of the signed-in user count as new. The caller's claims must
 * carry an external user id that equals the UserId in the query; otherwise access is refused. The
 * count then comes from a single repository call for that id and is returned as Total.
 */
using MediatR;
using Brateria.Core.Providers;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Notification.Features.GetNumberOfUnreadNotificationsForUser;

/// <summary>
/// Handler to process the request to get the total number of unread notifications for a user
/// </summary>
public class GetNumberOfUnreadNotificationsForUserQueryHandler : IRequestHandler<GetNumberOfUnreadNotificationsForUserQuery, GetNumberOfUnreadNotificationsForUserResponseDto>
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly INotificationRepository _repository;

    public GetNumberOfUnreadNotificationsForUserQueryHandler(INotificationRepository repository, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    /// <inheritdoc />
    public async Task<GetNumberOfUnreadNotificationsForUserResponseDto> Handle(GetNumberOfUnreadNotificationsForUserQuery request, CancellationToken cancellationToken)
    {
        var user = _authenticatedCustomClaimsProvider.GetUserClaims();

        // A missing external id claim and a mismatched UserId throw the same exception with the
        // same message.
        if (user.UserExternalId == null)
        {
            throw new UnauthorizedAccessException("user Mismatch");
        }

        if (request.UserId != user.UserExternalId.Value)
        {
            throw new UnauthorizedAccessException("user Mismatch");
        }

        // The repository returns a count, which goes straight into Total. UserCreator uses the
        // same call to fill NumberOfNewNotifications.
        var notifications = await _repository.GetNewNotificationsForUser(user.UserExternalId.Value);

        return new GetNumberOfUnreadNotificationsForUserResponseDto
        {
            Total = notifications,
        };
    }
}
