/*
 * Deletes a group in Users and then in Dossiers, using the one id the caller supplies. Users
 * receives it as GroupId and Dossiers as ExternalGroupId. The Dossiers delete is sent only after
 * the Users delete has finished, and an exception from the first stops the second.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using UsersGroupCommand = Brateria.Users.Contracts.V1.Group.Command;
using UsersGroupDto = Brateria.Users.Contracts.V1.Group.Dto;
using DossiersGroupCommand = Brateria.Dossiers.Contracts.V1.Group.Command;
using DossiersGroupDto = Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.DossierManager.V1.User.CommandHandlers;

internal sealed class DeleteGroupCommandHandler(
    ISender sender,
    ILogger<DeleteGroupCommandHandler> logger)
    : IRequestHandler<DeleteGroupCommand, DeleteGroupResponseDto>
{
    public async Task<DeleteGroupResponseDto> Handle(DeleteGroupCommand request, CancellationToken cancellationToken)
    {
        // Group is the only input read below, and a null value stops the handler before either
        // delete is sent.
        if (request.Group == null) throw new RequiredPropertyIsNullException(nameof(request.Group));

        // The Users group id is the external id the Dossiers group was created under.
        var deleteGroupInUsersCommand = new UsersGroupCommand.DeleteGroupCommand
        {
            Group = new UsersGroupDto.DeleteGroupRequestDto { GroupId = request.Group.GroupId }
        };
        await sender.Send(deleteGroupInUsersCommand, cancellationToken);

        var deleteGroupInDossiersCommand = new DossiersGroupCommand.DeleteGroupCommand
        {
            Group = new DossiersGroupDto.DeleteGroupRequestDto { ExternalGroupId = request.Group.GroupId }
        };
        await sender.Send(deleteGroupInDossiersCommand, cancellationToken);

        logger.LogInformation("Group {ExternalGroupId} deleted in Users and Dossiers.", request.Group.GroupId);

        // The response carries no data, and reaching this line means both deletes returned.
        return new DeleteGroupResponseDto();
    }
}
