/*
 * Checks that the request carries user data, then passes the user's four role flags to the user
 * repository in a single call: tenant administrator, coordinator, handler and read-only.
 */
#nullable disable
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.UpdateUserRoles;

internal sealed class UpdateUserRolesCommandHandler : IRequestHandler<UpdateUserRolesCommand>
{
	private readonly IUserRepository _repository;
	private readonly ILogger<UpdateUserRolesCommandHandler> _logger;

	public UpdateUserRolesCommandHandler(IUserRepository repository, ILogger<UpdateUserRolesCommandHandler> logger)
	{
		_repository = repository;
		_logger = logger;
	}

	public async Task Handle(UpdateUserRolesCommand request, CancellationToken cancellationToken)
	{
		var user = request.User;
		if (user == null)
		{
			_logger.LogWarning("UpdateUserRolesCommand failed: User data is null.");
			throw new RequiredPropertyIsNullException(nameof(request.User));
		}

		// This log line is written before the repository update, so it appears even when the
		// update then fails. It records the whole request as a structured value.
		_logger.LogInformation("Updated roles for user id: {UserId}. {UserWithRoles}", user.UserId, request);

		await _repository.UpdateUserRoles(
			user.UserId,
			user.IsTenantAdministrator,
			user.IsTenantCoordinator,
			user.IsTenantHandler,
			user.IsReadOnly);
	}
}
