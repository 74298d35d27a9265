/*
 * Checks the required ids, then returns the existing user's id, or first makes sure the tenant
 * exists and then creates the user. The lookups go by external ids, while the new user row stores
 * the internal tenant id.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Dossiers.Contracts.V1.User.Command;
using Brateria.Dossiers.Contracts.V1.User.Dto;
using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.V1.Dossier.Features.CreateUser;

/// <summary>
/// Creates a user keyed by its external id within its tenant, creating the tenant on its first
/// user. It is idempotent: a repeat request gets the existing user's id back.
/// </summary>
internal sealed class CreateUserCommandHandler(IUserRepository userRepository, ITenantRepository tenantRepository, ILogger<CreateUserCommandHandler> logger) : IRequestHandler<CreateUserCommand, CreateUserResponseDto>
{
    public async Task<CreateUserResponseDto> Handle(CreateUserCommand request, CancellationToken cancellationToken)
    {
        // All three checks run before any repository call, so a bad request leaves the database
        // unchanged.
        if (request.User == null) throw new RequiredPropertyIsNullException(nameof(request.User));
        if (!request.User.ExternalTenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(request.User.ExternalTenantId));
        if (!request.User.ExternalUserId.HasValue) throw new RequiredPropertyIsNullException(nameof(request.User.ExternalUserId));

        // The lookup goes by external tenant id and external user id together, so the same
        // external user id under another tenant counts as a different user.
        var existingUser = await userRepository.GetUserByExternalUserIdAsync(request.User.ExternalTenantId.Value, request.User.ExternalUserId.Value);
        if (existingUser != null)
        {
            return new CreateUserResponseDto { UserId = existingUser.Id };
        }

        var tenant = await tenantRepository.GetTenantByExternalTenantIdAsync(request.User.ExternalTenantId.Value);
        // The ?? calls CreateTenantAsync only when no tenant was found. Either way, tenantId holds
        // the internal tenant id, not the external one.
        var tenantId = tenant?.Id ?? await tenantRepository.CreateTenantAsync(new Tenant { ExternalId = request.User.ExternalTenantId.Value });

        // The user is linked by the internal tenant id obtained above.
        var userId = await userRepository.CreateUserAsync(new Domain.Entities.User
        {
            ExternalId = request.User.ExternalUserId.Value,
            TenantId = tenantId
        });
        // Only the new-user path logs. Returning an existing user writes no log entry.
        logger.LogInformation("New user created successfully with id: {NewUserId}.", userId);

        return new CreateUserResponseDto { UserId = userId };
    }
}
