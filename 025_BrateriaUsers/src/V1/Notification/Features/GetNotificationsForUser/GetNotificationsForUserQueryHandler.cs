/*
 * Returns one page of the signed-in user's notifications and marks them as read. After the same
 * claim check as the other notification handlers, the repository supplies the page, the creator
 * maps each entity to a response DTO, and a separate repository call gives the total count. Only
 * after that are the returned notifications marked as read, with one call per notification.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Notification.Features.GetNotificationsForUser;

/// <summary>
/// Handler to process the request to get the Notifications for a user
/// </summary>
public class GetNotificationsForUserQueryHandler : IRequestHandler<GetNotificationsForUserQuery, GetNotificationsResult>
{
    private readonly INotificationRepository _repository;
    private readonly ICreator<DbModel.Notification, GetNotificationResponseDto> _creator;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    public GetNotificationsForUserQueryHandler(INotificationRepository repository, ICreator<DbModel.Notification, GetNotificationResponseDto> creator, IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _creator = creator;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    /// <inheritdoc />
    public async Task<GetNotificationsResult> Handle(GetNotificationsForUserQuery request, CancellationToken cancellationToken)
    {
        var user = _authenticatedCustomClaimsProvider.GetUserClaims();

        if (user.UserExternalId == null)
        {
            throw new UnauthorizedAccessException("user Mismatch");
        }

        if (request.UserId != user.UserExternalId.Value)
        {
            throw new UnauthorizedAccessException("user Mismatch");
        }

        // PageSize and PageNumber are passed through unchanged; any limits on them are applied in
        // the repository.
        var notificationsResult = await _repository.GetNotificationsForUser(user.UserExternalId.Value, request.PageSize, request.PageNumber);

        // Mapping runs before the read flags are set below, so the response is built from the
        // entities as they were fetched.
        var response = await notificationsResult.SelectAsync(_creator.CreateAsync);

        var total = await _repository.GetNumberOfNotificationsForUser(user.UserExternalId.Value);

        // Each SetIsRead call is awaited separately, so a page of 20 notifications makes 20
        // repository calls.
        foreach (var notification in notificationsResult)
        {
            await _repository.SetIsRead(notification.Id, true);
        }

        // PageAmount is the number of items on this page, not the number of pages. For example, a
        // last page holding 3 items out of a Total of 23 gives 3.
        return new GetNotificationsResult()
        {
            Notifications = response,
            PageAmount = response.Count(),
            Total = total
        };
    }
}
