using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.Group.Command;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Group.Features.UpdateGroup;

/// <summary>
/// Changes the role flags of a group; a flag left null keeps its stored value and an unknown group
/// is ignored by the repository.
/// </summary>
internal sealed class UpdateGroupCommandHandler : IRequestHandler<UpdateGroupCommand>
{
    private readonly IGroupRepository _groupRepository;
    private readonly ILogger<UpdateGroupCommandHandler> _logger;

    public UpdateGroupCommandHandler(IGroupRepository groupRepository, ILogger<UpdateGroupCommandHandler> logger)
    {
        _groupRepository = groupRepository;
        _logger = logger;
    }

    public async Task Handle(UpdateGroupCommand request, CancellationToken cancellationToken)
    {
        var group = request.Group;
        if (group == null)
        {
            _logger.LogWarning("UpdateGroupCommand failed: Group is null.");
            throw new RequiredPropertyIsNullException(nameof(request.Group));
        }

        await _groupRepository.UpdateGroup(group.Id, group.IsTenantAdministrator, group.IsTenantCoordinator, group.IsTenantHandler, group.IsReadOnly);
        _logger.LogInformation("Updated roles for group id: {GroupId}.", group.Id);
    }
}
