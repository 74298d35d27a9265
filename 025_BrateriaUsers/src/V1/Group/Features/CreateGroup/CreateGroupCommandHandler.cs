using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Group.Command;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Group.Features.CreateGroup;

/// <summary>
/// Creates a group of a virtual tenant, or updates the roles of the group that tenant already has
/// under the same external id.
/// </summary>
internal sealed class CreateGroupCommandHandler : IRequestHandler<CreateGroupCommand, CreateGroupResponseDto>
{
    private readonly IGroupRepository _groupRepository;
    private readonly ICreator<CreateGroupRequestDto, DbModel.Group> _groupCreator;
    private readonly ILogger<CreateGroupCommandHandler> _logger;

    public CreateGroupCommandHandler(IGroupRepository groupRepository, ICreator<CreateGroupRequestDto, DbModel.Group> groupCreator, ILogger<CreateGroupCommandHandler> logger)
    {
        _groupRepository = groupRepository;
        _groupCreator = groupCreator;
        _logger = logger;
    }

    public async Task<CreateGroupResponseDto> Handle(CreateGroupCommand request, CancellationToken cancellationToken)
    {
        if (request.Group == null)
        {
            _logger.LogWarning("CreateGroupCommand failed: Group is null.");
            throw new RequiredPropertyIsNullException(nameof(request.Group));
        }

        // The creator checks every required field before any lookup.
        var group = await _groupCreator.CreateAsync(request.Group);

        // The external id is unique within a virtual tenant, so a repeated create updates the
        // stored group instead of inserting a second one.
        var existingGroup = await _groupRepository.GetGroupByVirtualTenant(group.ExternalId, group.VirtualTenantId);
        if (existingGroup != null)
        {
            await _groupRepository.UpdateGroup(existingGroup.Id, group.IsTenantAdministrator, group.IsTenantCoordinator, group.IsTenantHandler, group.IsReadOnly);
            _logger.LogInformation("Existing group found with id: {GroupId}; its roles were updated.", existingGroup.Id);

            return new CreateGroupResponseDto { GroupId = existingGroup.Id };
        }

        var groupId = await _groupRepository.CreateGroup(group);
        _logger.LogInformation("Group created with id: {GroupId}.", groupId);

        return new CreateGroupResponseDto { GroupId = groupId };
    }
}
