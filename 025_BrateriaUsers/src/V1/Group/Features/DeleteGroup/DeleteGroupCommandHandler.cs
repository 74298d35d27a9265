/*
 * Handles a delete-group command by passing the group's own id to the repository and logging it.
 * The response is empty, so a caller learns nothing of whether a row was removed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.Group.Command;
using Brateria.Users.Contracts.V1.Group.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.Group.Features.DeleteGroup;

/// <summary>
/// Deletes a group by its own id; deleting an unknown id does nothing.
/// </summary>
internal sealed class DeleteGroupCommandHandler : IRequestHandler<DeleteGroupCommand, DeleteGroupResponseDto>
{
    private readonly IGroupRepository _groupRepository;
    private readonly ILogger<DeleteGroupCommandHandler> _logger;

    public DeleteGroupCommandHandler(IGroupRepository groupRepository, ILogger<DeleteGroupCommandHandler> logger)
    {
        _groupRepository = groupRepository;
        _logger = logger;
    }

    public async Task<DeleteGroupResponseDto> Handle(DeleteGroupCommand request, CancellationToken cancellationToken)
    {
        // A missing group body is the only input rejected here; the id itself is not checked.
        if (request.Group == null)
            throw new RequiredPropertyIsNullException(nameof(request.Group));

        await _groupRepository.DeleteGroup(request.Group.GroupId);
        // Logged only after the repository call has returned without throwing.
        _logger.LogInformation("Deleted group with id {GroupId} from the users domain.", request.Group.GroupId);

        return new DeleteGroupResponseDto();
    }
}
