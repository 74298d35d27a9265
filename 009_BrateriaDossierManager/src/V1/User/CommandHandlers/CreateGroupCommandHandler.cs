/*
 * Creates a group in Users with its name, tenant ids, external id and role flags, then registers
 * it in Dossiers under the group id Users returns. The two sends run in order, and an exception in
 * the first means Dossiers is never called. Dossiers receives only that external link, not the
 * name or the flags. The group id Dossiers returns appears only in the log.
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

internal sealed class CreateGroupCommandHandler(
    ISender sender,
    ILogger<CreateGroupCommandHandler> logger)
    : IRequestHandler<CreateGroupCommand, CreateGroupResponseDto>
{
    public async Task<CreateGroupResponseDto> Handle(CreateGroupCommand request, CancellationToken cancellationToken)
    {
        // Group is the only input read below, and a null value stops the handler before either
        // service is called.
        if (request.Group == null) throw new RequiredPropertyIsNullException(nameof(request.Group));

        // The group is created in Users first; its id is the external id the Dossiers group is
        // created under.
        var createGroupInUsersCommand = new UsersGroupCommand.CreateGroupCommand
        {
            Group = new UsersGroupDto.CreateGroupRequestDto
            {
                Name = request.Group.Name,
                IdPTenantId = request.Group.IdpTenantId,
                ExternalId = request.Group.ExternalId,
                VirtualTenantId = request.Group.VirtualTenantId,
                IsTenantAdministrator = request.Group.IsTenantAdministrator,
                IsTenantCoordinator = request.Group.IsTenantCoordinator,
                IsTenantHandler = request.Group.IsTenantHandler,
                IsReadOnly = request.Group.IsReadOnly,
            }
        };
        var createGroupInUsersResult = await sender.Send(createGroupInUsersCommand, cancellationToken);

        var createGroupInDossiersCommand = new DossiersGroupCommand.CreateGroupCommand
        {
            Group = new DossiersGroupDto.CreateGroupRequestDto
            {
                ExternalGroupId = createGroupInUsersResult.GroupId,
            }
        };
        // The Dossiers result is read only for its GroupId, which goes into the log line below.
        var createGroupInDossiersResult = await sender.Send(createGroupInDossiersCommand, cancellationToken);

        logger.LogInformation("Group {ExternalGroupId} created in Users and as group {GroupId} in Dossiers.",
            createGroupInUsersResult.GroupId, createGroupInDossiersResult.GroupId);

        // Callers get the Users group id. The delete handler sends this same id to Users as
        // GroupId and to Dossiers as ExternalGroupId.
        return new CreateGroupResponseDto
        {
            ExternalGroupId = createGroupInUsersResult.GroupId,
        };
    }
}
