/*
 * Creates a group for an external group id unless one already exists. For an existing group, its
 * stored id is returned unchanged. Otherwise the creator builds a new entity, and the repository
 * stores it and supplies the new id.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Group.Features.CreateGroup;

internal sealed class CreateGroupCommandHandler(IGroupRepository repository, ICreator<CreateGroupRequestDto, Domain.Entities.Group> creator, ILogger<CreateGroupCommandHandler> logger) : IRequestHandler<CreateGroupCommand, CreateGroupResponseDto>
{
    private readonly IGroupRepository _repository = repository;
    private readonly ICreator<CreateGroupRequestDto, Domain.Entities.Group> _creator = creator;
    private readonly ILogger<CreateGroupCommandHandler> _logger = logger;

    public async Task<CreateGroupResponseDto> Handle(CreateGroupCommand request, CancellationToken cancellationToken)
    {
        if (request.Group == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Group));
        }

        // This repeats the check in CreateGroupCreator so that the lookup below can use the value.
        if (!request.Group.ExternalGroupId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Group.ExternalGroupId));
        }

        var existingGroup = await _repository.GetGroupByExternalGroupId(request.Group.ExternalGroupId.Value);

        // A repeated call with the same external id only logs and returns the stored id, so
        // callers get the same response shape for a new group and an existing one.
        if (existingGroup != null)
        {
            _logger.LogInformation("Existing group found with id: {GroupId}. No new group will be created.", existingGroup.Id);
            return new CreateGroupResponseDto { GroupId = existingGroup.Id };
        }

        var newGroup = await _creator.CreateAsync(request.Group);
        // The real id comes from the repository, because the creator builds the entity with id 0.
        var newGroupId = await _repository.CreateGroupAsync(newGroup);

        _logger.LogInformation("CreateGroupCommand completed successfully with id: {NewGroupId}.", newGroupId);

        return new CreateGroupResponseDto { GroupId = newGroupId };
    }
}
