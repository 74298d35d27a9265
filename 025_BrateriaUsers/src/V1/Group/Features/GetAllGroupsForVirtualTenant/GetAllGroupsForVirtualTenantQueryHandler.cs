/*
 * Answers a query for the groups of one virtual tenant. The repository loads the matching database
 * groups using both the virtual tenant id and the IdP tenant id from the request. Each group is
 * then converted into a response DTO by the injected creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Contracts.V1.Group.Query;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Group.Features.GetAllGroupsForVirtualTenant;

internal sealed class GetAllGroupsForVirtualTenantQueryHandler : IRequestHandler<GetAllGroupsFromVirtualTenantQuery, IEnumerable<GetGroupResponseDto>>
{
    public IGroupRepository _groupRepository;

    public ICreator<DbModel.Group, GetGroupResponseDto> _groupCreator;

    public GetAllGroupsForVirtualTenantQueryHandler(IGroupRepository groupRepository, ICreator<DbModel.Group, GetGroupResponseDto> groupCreator)
    {
        this._groupRepository = groupRepository;
        this._groupCreator = groupCreator;
    }

    public async Task<IEnumerable<GetGroupResponseDto>> Handle(GetAllGroupsFromVirtualTenantQuery request, CancellationToken cancellationToken)
    {
        // Both ids go to the repository as they are, with no check here; how it treats missing or
        // unmatched ids is decided there.
        var groups = await this._groupRepository.GetGroupsByVirtualTenantId(request.VirtualTenantId, request.IdpTenantId);

        // SelectAsync passes each loaded group through the creator's CreateAsync and awaits the
        // mapped results.
        return await groups.SelectAsync(this._groupCreator.CreateAsync);
    }
}
