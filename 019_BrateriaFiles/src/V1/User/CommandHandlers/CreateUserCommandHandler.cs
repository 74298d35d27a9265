/*
 * Creates a user for a pair of external tenant and user ids, or returns the user that already
 * exists for that pair. Handle checks that the request has a user and both ids, then looks up an
 * existing user by the pair and returns its id if one is found. Otherwise it has the injected
 * creator build the entity, saves it through the repository, logs the new id and returns it.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Files.Contracts.V1.User.Command;
using Brateria.Files.Contracts.V1.User.Dto;
using Brateria.Files.Repository;

namespace Brateria.Files.V1.User.CommandHandlers;

internal sealed class CreateUserCommandHandler : IRequestHandler<CreateUserCommand, CreateUserResponseDto>
{
    private readonly IUserRepository _repository;
    private readonly ICreator<CreateUserRequestDto, DbModel.User> _creator;
    private readonly ILogger<CreateUserCommandHandler> _logger;

    public CreateUserCommandHandler(
        IUserRepository repository,
        ICreator<CreateUserRequestDto, DbModel.User> creator,
        ILogger<CreateUserCommandHandler> logger)
    {
        _repository = repository;
        _creator = creator;
        _logger = logger;
    }

    public async Task<CreateUserResponseDto> Handle(CreateUserCommand request, CancellationToken cancellationToken)
    {
        // The validator skips a null User, so this check is what rejects one.
        if (request.User is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.User));
        }

        if (!request.User.ExternalTenantId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.User.ExternalTenantId));
        }

        if (!request.User.ExternalUserId.HasValue)
        {
            throw new RequiredPropertyIsNullException(nameof(request.User.ExternalUserId));
        }

        // The lookup uses both ids; a match returns its Id without creating a user or logging.
        var getResult = await _repository.GetUserByExternalUserIdAsync(request.User.ExternalTenantId.Value, request.User.ExternalUserId.Value);
        // Because of this early return, a second call with the same pair gives back the first
        // user's id instead of adding a duplicate.
        if (getResult is not null)
        {
            return new CreateUserResponseDto { UserId = getResult.Id };
        }

        // The creator maps the DTO to an entity, and the repository then assigns the persisted id.
        DbModel.User user = await _creator.CreateAsync(request.User);

        // The repository returns the id of the newly stored user, and that id goes into the
        // response.
        int userId = await _repository.CreateUserAsync(user);

        if (_logger.IsEnabled(LogLevel.Information))
        {
            _logger.LogInformation("New user created successfully with id: {NewUserId}.", userId);
        }

        return new CreateUserResponseDto { UserId = userId };
    }
}
