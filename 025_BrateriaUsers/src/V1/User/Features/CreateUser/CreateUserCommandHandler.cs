/*
 * Checks a create-user request and saves a user through the creator and repository, taking one of
 * three paths. Requests marked FromSystem skip every authorization check and are saved right after
 * the required-field checks. Otherwise the signed-in user's IdP record, the target virtual tenant
 * and the target IdP user must all exist. A global admin, confirmed by both the stored flag and
 * the custom claims, who creates a user for their own IdP user id is saved without the tenant
 * match. Every other request is saved only if the virtual tenant and the target IdP user share the
 * same IdP tenant.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Core.Providers;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.DbModel;
using Brateria.Users.Providers;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.CreateUser;

/// <summary>
/// This class handles the CQRS command to create a user.
/// </summary>
internal sealed class CreateUserCommandHandler : IRequestHandler<CreateUserCommand, CreateUserResponseDto>
{
    private readonly IUserRepository _repository;
    private readonly IVirtualTenantRepository _virtualTenantRepository;
    private readonly ICreator<CreateUserRequestDto, DbModel.User> _userCreator;
    private readonly ILogger<CreateUserCommandHandler> _logger;
    private readonly ISignedInUserProvider _signedInUserProvider;
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateUserCommandHandler"/> class.
    /// </summary>
    /// <param name="repository">Injected Instance of <see cref="IUserRepository"/>.</param>
    /// <param name="userCreator">Instance of ICreator&lt;CreateUserRequestDto, User&gt;</param>
    /// <param name="logger">Instance of <see cref="ILogger"/>.</param>
    /// <param name="signedInUserProvider">Instance of ISignedInUserProvider</param>
    /// <param name="virtualTenantRepository">Instance of IVirtualTenantRepository</param>
    /// <param name="authenticatedCustomClaimsProvider">Instance of IAuthenticatedCustomClaimsProvider</param>
    public CreateUserCommandHandler(IUserRepository repository, ICreator<CreateUserRequestDto, DbModel.User> userCreator, ILogger<CreateUserCommandHandler> logger,
                                    ISignedInUserProvider signedInUserProvider, IVirtualTenantRepository virtualTenantRepository,
                                    IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider)
    {
        _repository = repository;
        _userCreator = userCreator;
        _logger = logger;
        _signedInUserProvider = signedInUserProvider;
        _virtualTenantRepository = virtualTenantRepository;
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
    }

    /// <summary>
    /// Handles a request to create a new user.
    /// </summary>
    /// <param name="request">Request data.</param>
    /// <param name="cancellationToken">Not used.</param>
    /// <returns>A tasked <see cref="CreateUserResponseDto"/> instance.</returns>
    /// <exception cref="RequiredPropertyIsNullException">Thrown when the IdPUserId, VirtualTenantId and/or ExternalTenantId property is null.</exception>
    public async Task<CreateUserResponseDto> Handle(CreateUserCommand request, CancellationToken cancellationToken)
    {
        // The checks run in this order, so the exception names User first, then IdPUserId, then
        // ExternalTenantId. The last two are nullable and are read with .Value further down, which
        // relies on these checks.
        if (request.User is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.User));
        }

        if (request.User.IdPUserId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.User.IdPUserId));
        }

        if (request.User.ExternalTenantId is null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.User.ExternalTenantId));
        }

        // The system path needs no signed-in user, tenant lookup or role check, and it returns
        // before any of them run.
        if (request.User.FromSystem)
        {
            var userFromSystem = await _userCreator.CreateAsync(request.User);
            var userId2       = await _repository.CreateUserAsync(userFromSystem);
            _logger.LogInformation("User successfully saved in the database with id: {UserId}", userId2);

            return new CreateUserResponseDto
            {
                UserId = userId2
            };
        }

        var signedInUser = _signedInUserProvider.GetSignedInUser();
        // The signed-in IdP user is found by unique identifier alone, with no tenant id in the
        // key.
        var signedInIdPUser = await _repository.GetIdpUsersByUserUniqueIdentifier(signedInUser.UserUniqueIdentifier);
        // ExternalTenantId from the request is used as the virtual tenant's id for this lookup.
        var virtualTenant = await _virtualTenantRepository.GetTenantByIdAsync(request.User.ExternalTenantId.Value);

        // Both lookups above run before either result is checked. A missing record ends the
        // request with the variable's name in the exception.
        if (signedInIdPUser is null)
        {
            throw new RequiredPropertyIsNullException(nameof(signedInIdPUser));
        }

        if (virtualTenant is null)
        {
            throw new RequiredPropertyIsNullException(nameof(virtualTenant));
        }

        var claims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // This is the IdP user the new user is being created for, which can differ from the
        // signed-in one.
        var idPUserNew = await _repository.GetIdPUserByIdAsync(request.User.IdPUserId.Value);

        if (idPUserNew is null)
        {
            throw new RequiredPropertyIsNullException(nameof(idPUserNew));
        }

        // Both flags are required. A stored global-admin flag without the matching claim, or a
        // claim without the stored flag, falls through to the tenant match below.
        if (signedInIdPUser.IsGlobalAdmin && claims.IsGlobalAdmin)
        {
            // A global admin creating a user for a different IdP user id is not shortcut here and
            // still faces the tenant check.
            if (signedInIdPUser.Id == request.User.IdPUserId)
            {
                var userFromGlobalAdmin = await _userCreator.CreateAsync(request.User);
                var userId3 = await _repository.CreateUserAsync(userFromGlobalAdmin);
                _logger.LogInformation("User successfully saved in the database with id: {UserId}", userId3);

                return new CreateUserResponseDto
                {
                    UserId = userId3
                };
            }
        }

        // Example: a virtual tenant under IdP tenant A and a target IdP user under IdP tenant B
        // throws. When both are under A, the user is created.
        if (virtualTenant.IdPTenantId != idPUserNew.IdPTenantId)
        {
            throw new UnauthorizedAccessException("IdPTenantId mismatch");
        }

        // This is the same creator and repository sequence as the other two paths, reached only
        // after the tenant match passes.
        var user           = await _userCreator.CreateAsync(request.User);
        var userId        = await _repository.CreateUserAsync(user);
        _logger.LogInformation("User successfully saved in the database with id: {UserId}", userId);

        return new CreateUserResponseDto
        {
            UserId = userId
        };
    }
}
