/*
 * Sends the query's external id and virtual tenant id to the group repository. A found row is
 * mapped by the injected creator, which copies the group's own key into GroupId.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.Group.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Group.Features.GetGroupByNameAndVirtualTenantId;

/// <summary>
/// Finds the group of a virtual tenant by its external id; an unknown group gives null, not an
/// error.
/// </summary>
internal sealed class GetGroupByNameAndVirtualTenantIdQueryHandler : IRequestHandler<GetGroupByNameAndVirtualTenantIdQuery, GetGroupResponseDto?>
{
    private readonly IGroupRepository _groupRepository;
    private readonly ICreator<DbModel.Group, GetGroupResponseDto> _groupCreator;

    public GetGroupByNameAndVirtualTenantIdQueryHandler(IGroupRepository groupRepository, ICreator<DbModel.Group, GetGroupResponseDto> groupCreator)
    {
        _groupRepository = groupRepository;
        _groupCreator = groupCreator;
    }

    public async Task<GetGroupResponseDto?> Handle(GetGroupByNameAndVirtualTenantIdQuery request, CancellationToken cancellationToken)
    {
        // Only ExternalId is checked; VirtualTenantId is passed on as given.
        if (request.ExternalId is null)
            throw new RequiredPropertyIsNullException(nameof(request.ExternalId));

        var group = await _groupRepository.GetGroupByVirtualTenant(request.ExternalId, request.VirtualTenantId);

        // The creator runs only for a found group, so it never receives null.
        if (group != null)
            return await _groupCreator.CreateAsync(group);

        return null;
    }
}
