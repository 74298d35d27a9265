/*
 * Removes a user from their tenant. It loads the user by id, asks the user repository to remove
 * them, clears the dossiers assigned to that user, and then writes an audit entry. The entry names
 * the acting admin, the removed user and the correlation id. The steps run in that order, so an
 * exception from the removal skips the dossier cleanup. An exception from either call also skips
 * the audit entry.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Users.Repository;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Providers;
using IUserRepository = Brateria.Users.Repository.IUserRepository;

namespace Brateria.Users.V1.User.Features.RemoveUserFromTenant;

public class RemoveUserFromTenantCommandHandler : IRequestHandler<RemoveUserFromTenantCommand>
{
    private readonly IUserRepository _userRepository;
    private readonly IDossierRepository _dossierRepository;
    private readonly ILogger<RemoveUserFromTenantCommandHandler> _logger;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly ICorrelationIdProvider _correlationIdProvider;


    public RemoveUserFromTenantCommandHandler(
        IUserRepository userRepository,
        IDossierRepository dossierRepository,
        ILogger<RemoveUserFromTenantCommandHandler> logger,
        IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider,
        ICorrelationIdProvider correlationIdProvider)
    {
        _userRepository = userRepository;
        _dossierRepository = dossierRepository;
        _logger = logger;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _correlationIdProvider = correlationIdProvider;
    }

    public async Task Handle(RemoveUserFromTenantCommand request, CancellationToken cancellationToken)
    {
        var user = request.User;
        var authenticatedCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // When the caller's claims carry no UserExternalId, the audit entry names the literal
        // "System" as the actor.
        var adminUserId = authenticatedCustomClaims.UserExternalId?.ToString() ?? "System";
        string correlationId = _correlationIdProvider.GetOrCreateCorrelationId();

        // A null user is logged and rejected before any repository call, so nothing is changed.
        if (user == null)
        {
            _logger.LogWarning("RemoveUserFromTenantCommand failed: User details are null.");
            throw new RequiredPropertyIsNullException(nameof(user));
        }
        
        DbModel.User dbUser = await _userRepository.GetUserByIdAsync(user.UserId);
        
        // A user id with no stored user throws KeyNotFoundException, and nothing is removed or
        // cleared.
        if (dbUser is null)
		    throw new KeyNotFoundException($"User with userId {user.UserId} does not exist (anymore), this error should not occur");

        await _userRepository.RemoveUserFromTenantAsync(dbUser);

        // Dossier cleanup uses the request's UserId, the same value used for the lookup, and runs
        // only after the removal call completes.
        await _dossierRepository.ClearAssignedDossiersAsync(user.UserId);
        
        // The audit entry is written at warning level and only after both repository calls
        // succeed.
        _logger.LogWarning(
            "Admin {AdminUserId} removed user {RemovedUserId} from tenant, CorrelationId: {CorrelationId}",
                       adminUserId,
                       user.UserId,
                       correlationId
        );    
    }
}
