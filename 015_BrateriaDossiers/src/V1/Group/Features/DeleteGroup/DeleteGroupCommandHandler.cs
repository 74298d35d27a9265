/*
 * Removes a group from the dossier domain by its external group id, then logs that id and returns
 * an empty response.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.Group.Command;
using Brateria.Dossiers.Contracts.V1.Group.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Group.Features.DeleteGroup;

internal sealed class DeleteGroupCommandHandler(
    IGroupRepository repository,
    ILogger<DeleteGroupCommandHandler> logger) : IRequestHandler<DeleteGroupCommand, DeleteGroupResponseDto>
{
    private readonly IGroupRepository _repository = repository;
    private readonly ILogger<DeleteGroupCommandHandler> _logger = logger;

    public async Task<DeleteGroupResponseDto> Handle(DeleteGroupCommand request, CancellationToken cancellationToken)
    {
        if (request.Group == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Group));
        }

        // Only a null group object is rejected. The external id goes to the repository as given,
        // and the repository decides what a missing group does.
        await _repository.DeleteGroup(request.Group.ExternalGroupId);

        _logger.LogInformation("Succesfully deleted group with id {GroupId} from dossier-domain.", request.Group.ExternalGroupId);

        return new DeleteGroupResponseDto();
    }
}
