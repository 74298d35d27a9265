/*
 * Lists the groups assigned to one dossier as response DTOs. A request without a dossier id is
 * rejected; otherwise the group repository loads the groups by dossier id and each one is mapped
 * through the group creator.
 */
using MediatR;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Contracts.V1.Group.Query;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Group.Features.GetAllGroupsForDossier;

internal sealed class GetAllGroupsForDossierQueryHandler(
    ICreator<Domain.Entities.Group, GetGroupResponseDto> creator,
    IDossierRepository dossierRepository,
    IGroupRepository groupRepository) : IRequestHandler<GetAllGroupsForDossierQuery, IEnumerable<GetGroupResponseDto>>
{
    private readonly IDossierRepository _dossierRepository = dossierRepository;
    private readonly IGroupRepository _groupRepository = groupRepository;
    private readonly ICreator<Domain.Entities.Group, GetGroupResponseDto> _creator = creator;

    public async Task<IEnumerable<GetGroupResponseDto>> Handle(GetAllGroupsForDossierQuery request,
        CancellationToken cancellationToken)
    {
        if (!request.DossierId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.DossierId));
        }

        // Groups are looked up by the dossier's internal integer id.
        var groups = await _groupRepository.GetAllGroupsByDossierId(request.DossierId.Value);

        // Each group is passed to the creator, which copies only its id and external id.
        return await groups.SelectAsync(x => _creator.CreateAsync(x));
    }
}
