/*
 * Reads a group with its assigned dossiers, filtered by tenant, search term and status ids, and
 * maps each dossier to a response DTO; nothing is written.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Extensions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;
using Brateria.Dossiers.V1.Group.Features.CreateGroup;

namespace Brateria.Dossiers.V1.Group.Features.GetAllDossiersByGroupId;

internal sealed class GetAllDossiersByGroupIdCommandHandler : IRequestHandler<GetAllDossiersByGroupIdCommand, IEnumerable<GetDossierResponseDto>>
{
    private readonly IGroupRepository _groupRepository;
    private readonly ILogger<CreateGroupCommandHandler> _logger;
    private readonly ICreator<Domain.Entities.Dossier, GetDossierResponseDto> _creator;

    public GetAllDossiersByGroupIdCommandHandler(IGroupRepository groupRepository, ILogger<CreateGroupCommandHandler> logger, ICreator<Domain.Entities.Dossier, GetDossierResponseDto> creator)
    {
        _groupRepository = groupRepository;
        _logger = logger;
        _creator = creator;
    }

    public async Task<IEnumerable<GetDossierResponseDto>> Handle(GetAllDossiersByGroupIdCommand request, CancellationToken cancellationToken)
    {
        if (request.Group == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Group));
        }


        // A null status list becomes an empty list, so the repository always receives a list;
        // whether an empty list means no status filter is up to the repository.
        var groupWithDossiers = await _groupRepository.GetGroupIncludingFilteredDossiers(request.Group.GroupId, request.Group.ExternalTenantId, request.Group.SearchTerm, request.Group.StatusIds ?? new List<Guid>());
        // A missing group surfaces as RequiredPropertyIsNullException named "group", not as a
        // separate not-found error.
        if (groupWithDossiers == null)
        {
            throw new RequiredPropertyIsNullException("group");
        }

        // The dossiers the repository query included are mapped one by one with the injected
        // creator.
        return await groupWithDossiers.AssignedDossiers!.AsEnumerable().SelectAsync(_creator.CreateAsync);
    }
}
