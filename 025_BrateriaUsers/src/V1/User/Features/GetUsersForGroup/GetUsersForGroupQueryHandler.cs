/*
 * Looks up a group by the external id in the request and returns the ids of the users that the
 * group repository lists for that group. Both steps go through the same repository.
 */
using MediatR;
using Brateria.Users.Repository;
using Brateria.Users.Contracts.V1.User.Query;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.DbModel;

namespace Brateria.Users.V1.User.Features.GetUsersForGroup;

public class GetUsersForGroupQueryHandler : IRequestHandler<GetUsersForGroupQuery, IEnumerable<Guid>>
{
    private readonly IGroupRepository _groupRepository;
    private readonly ICreator<Brateria.Users.DbModel.User, UserResponseDto> _userCreator;
    
    public GetUsersForGroupQueryHandler(
        IGroupRepository groupRepository,
        ICreator<Brateria.Users.DbModel.User, UserResponseDto> userCreator)
    {
        _groupRepository = groupRepository;
        _userCreator = userCreator;
    }

    public async Task<IEnumerable<Guid>> Handle(GetUsersForGroupQuery request, CancellationToken cancellationToken)
    {
        var group = await _groupRepository.GetGroupById(request.ExternalGroupId);

        // An unknown group throws KeyNotFoundException with the message "group", so a missing
        // group is never returned as an empty list.
        if (group == null)
        {
            throw new KeyNotFoundException("group");
        }
       
        // The lookup uses the loaded group's ExternalId and VirtualTenantId, so the tenant scope
        // comes from the stored group and not from the request.
        var users = await _groupRepository.GetUsersByGroup(group.ExternalId, group.VirtualTenantId);
        
        // Select is deferred, so the projection to ids runs when the caller enumerates the result.
        var ids = users.Select(x => x.Id);

        return ids;
    }
}
