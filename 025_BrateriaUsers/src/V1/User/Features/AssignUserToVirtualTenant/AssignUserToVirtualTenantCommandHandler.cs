/*
 * Assigns an existing user to a given tenant. The handler rejects a command without user details,
 * loads the user by UserId, and passes the loaded entity with the requested TenantId to the
 * repository. Each failure is logged as a warning, and success is logged as information.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.AssignUserToVirtualTenant;

/// <summary>
/// Handles the <see cref="AssignUserToTenantCommand"/> command
/// </summary>
internal sealed class AssignUserToVirtualTenantCommandHandler : IRequestHandler<AssignUserToTenantCommand>
{
    private readonly IUserRepository _repository;
    private readonly ILogger<AssignUserToVirtualTenantCommandHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="AssignUserToVirtualTenantCommandHandler"/> class
    /// </summary>
    /// <param name="repository">User repository instance</param>
    /// <param name="logger">Logger instance</param>
    public AssignUserToVirtualTenantCommandHandler(IUserRepository repository, ILogger<AssignUserToVirtualTenantCommandHandler> logger)
    {
        _repository = repository;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task Handle(AssignUserToTenantCommand request, CancellationToken cancellationToken)
    {
        var user = request.User;
        // Each failure is logged as a warning before its exception is thrown, so it shows in the
        // logs even if the caller catches the exception.
        if (user == null)
        {
            _logger.LogWarning("AssignUserToTenantCommand failed: User details are null.");
            throw new RequiredPropertyIsNullException(nameof(user));
        }

        // The user must exist before the assignment; the tenant id is not checked here and goes to
        // the repository as given.
        var userFromDb = await _repository.GetUserByIdAsync(user.UserId);

        if (userFromDb == null)
        {
            _logger.LogWarning("AssignUserToTenantCommand failed: User does not exist.");
            throw new KeyNotFoundException(nameof(userFromDb));
        }

        // The repository receives the entity from the lookup, not the raw id, so both calls work
        // on the same user record.
        await _repository.AssignUserToTenant(userFromDb, user.TenantId);
        _logger.LogInformation("user with id: {UserId} assigned to tenant: {TenantId}.", user.UserId, user.TenantId);
    }
}
