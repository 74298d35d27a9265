/*
 * Creates a user in three services in a fixed order. Users comes first, with the identity-provider
 * user id, the external tenant id, the role flags and FromSystem. Dossiers and then Files follow,
 * each given the user id from Users and the request's external tenant id. Every send is awaited
 * before the next begins, so an exception stops the chain and the remaining services are not
 * called. Each service returns its own user id, but only the Users id reaches the caller, while
 * the other two go only to the log.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.DossierManager.Contracts.V1.User.Command;
using Brateria.DossierManager.Contracts.V1.User.Dto;
using UsersUserCommand = Brateria.Users.Contracts.V1.User.Command;
using UsersUserDto = Brateria.Users.Contracts.V1.User.Dto;
using DossiersUserCommand = Brateria.Dossiers.Contracts.V1.User.Command;
using DossiersUserDto = Brateria.Dossiers.Contracts.V1.User.Dto;
using FilesUserCommand = Brateria.Files.Contracts.V1.User.Command;
using FilesUserDto = Brateria.Files.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.V1.User.CommandHandlers;

internal sealed class CreateUserCommandHandler(
    ISender sender,
    ILogger<CreateUserCommandHandler> logger)
    : IRequestHandler<CreateUserCommand, CreateUserResponseDto>
{
    public async Task<CreateUserResponseDto> Handle(CreateUserCommand request, CancellationToken cancellationToken)
    {
        // User is the only input read below, and a null value stops the handler before any service
        // is called.
        if (request.User == null) throw new RequiredPropertyIsNullException(nameof(request.User));

        // The user is created in Users first; its id is the external id the Dossiers and Files
        // users are created under, within the same tenant.
        var createUserInUsersCommand = new UsersUserCommand.CreateUserCommand
        {
            User = new UsersUserDto.CreateUserRequestDto
            {
                IdPUserId = request.User.IdPUserId,
                ExternalTenantId = request.User.ExternalTenantId,
                IsTenantAdministrator = request.User.IsTenantAdministrator,
                IsTenantCoordinator = request.User.IsTenantCoordinator,
                IsTenantHandler = request.User.IsTenantHandler,
                IsReadOnly = request.User.IsReadOnly,
                FromSystem = request.User.FromSystem,
            }
        };
        var createUserInUsersResult = await sender.Send(createUserInUsersCommand, cancellationToken);

        // The tenant id comes straight from the request rather than from the Users result, so all
        // three services receive the same ExternalTenantId value.
        var createUserInDossiersCommand = new DossiersUserCommand.CreateUserCommand
        {
            User = new DossiersUserDto.CreateUserRequestDto
            {
                ExternalUserId = createUserInUsersResult.UserId,
                ExternalTenantId = request.User.ExternalTenantId,
            }
        };
        var createUserInDossiersResult = await sender.Send(createUserInDossiersCommand, cancellationToken);

        // This is built the same way as the Dossiers command, and Files is called only after
        // Dossiers has answered.
        var createUserInFilesCommand = new FilesUserCommand.CreateUserCommand
        {
            User = new FilesUserDto.CreateUserRequestDto
            {
                ExternalUserId = createUserInUsersResult.UserId,
                ExternalTenantId = request.User.ExternalTenantId,
            }
        };
        var createUserInFilesResult = await sender.Send(createUserInFilesCommand, cancellationToken);

        logger.LogInformation("User {ExternalUserId} created in Users, as user {DossiersUserId} in Dossiers and as user {FilesUserId} in Files.",
            createUserInUsersResult.UserId, createUserInDossiersResult.UserId, createUserInFilesResult.UserId);

        // The Users user id is returned because it is the key that Dossiers and Files were given
        // for this user.
        return new CreateUserResponseDto
        {
            ExternalUserId = createUserInUsersResult.UserId,
        };
    }
}
