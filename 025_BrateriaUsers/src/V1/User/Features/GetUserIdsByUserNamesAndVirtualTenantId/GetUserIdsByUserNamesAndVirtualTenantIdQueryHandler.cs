using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.GetUserIdsByUserNamesAndVirtualTenantId;

/// <summary>
/// This class handles the CQRS GetUserIdsByUserNamesAndVirtualTenantIdQuery.
/// </summary>
internal sealed class GetUserIdsByUserNamesAndVirtualTenantIdQueryHandler: IRequestHandler<GetUserIdsByUserNamesAndVirtualTenantIdQuery, IReadOnlyCollection<GetUserIdByUserNameResponseDto>>
{
    private readonly IUserRepository _userRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="GetUserIdsByUserNamesAndVirtualTenantIdQueryHandler"/> class.
    /// </summary>
    /// <param name="userRepository">Instance of <see cref="IUserRepository"/> </param>
    public GetUserIdsByUserNamesAndVirtualTenantIdQueryHandler(IUserRepository userRepository) => _userRepository = userRepository;

    /// <summary>
    /// Gets teh user ids for the given user names for the given virtual tenant id.
    /// </summary>
    /// <param name="request">Properties are used for query execution</param>
    /// <param name="cancellationToken">cancellationToken not used</param>
    /// <returns>An instance of the <see cref="Task{TResult}"/> class containing response dto. Response is a list of UserNames and the associated Id.</returns>
    /// <exception cref="RequiredPropertyIsNullException">Throws RequiredPropertyNull fault type if a required property is missing or empty</exception>
    public async Task<IReadOnlyCollection<GetUserIdByUserNameResponseDto>> Handle(GetUserIdsByUserNamesAndVirtualTenantIdQuery request, CancellationToken cancellationToken)
    {
        // VirtualTenantId is nullable in the request, so an absent value is rejected before .Value
        // is read.
        if (!request.VirtualTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.VirtualTenantId));
        }

        // Only a null list is rejected. An empty list is passed on to the repository unchanged.
        if (request.UserNames is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.UserNames));
        }

        var foundUsers = await _userRepository.GetActiveUserIdsByUserNamesAndVirtualTenantIdAsync(
            request.VirtualTenantId.Value, request.UserNames);

        // Each key/value pair from the repository becomes one entry, with Key as the user name and
        // Value as the id. ToList materializes the result so callers get a fixed collection.
        return foundUsers.Select(item => new GetUserIdByUserNameResponseDto
                                     {
                                         UserName = item.Key,
                                         UserId = item.Value
                                     })
                         .ToList();
    }
}
