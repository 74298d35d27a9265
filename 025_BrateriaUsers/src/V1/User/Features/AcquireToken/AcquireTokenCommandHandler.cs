/*
 * Issues a bearer token for a person signing in through an identity provider. The handler
 * validates the request fields. It then looks up the stored login account by provider tenant and
 * unique identifier, and looks up the provider tenant itself, which must exist. The token is
 * generated from that tenant's TenantId plus an identity. For someone not yet stored, the identity
 * comes from the request; otherwise it comes from the stored account's identifier and name. The
 * groups always come from the request.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Core.Settings;
using Brateria.Users.Contracts.V1.User.Command;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Features.AcquireToken;

/// <summary>
/// Handler to process the acquire token request
/// </summary>
internal sealed class AcquireTokenCommandHandler : IRequestHandler<AcquireTokenCommand, AcquireTokenResponse>
{
    private readonly IUserRepository _userRepository;
    private readonly IIdPTenantRepository _idPTenantRepository;
    private readonly AuthenticationSettings _authenticationSettings;
    private readonly ILogger<AcquireTokenCommandHandler> _logger;

    /// <summary>
    /// Initializes a new instance of the <see cref="AcquireTokenCommandHandler" /> class
    /// </summary>
    /// <param name="userRepository">Repository instance</param>
    /// <param name="authenticationSettings">AuthenticationSettings instance</param>
    /// <param name="idPTenantRepository">IdP Tenant repository instance</param>
    /// <param name="logger">Logger instance</param>
    public AcquireTokenCommandHandler(IUserRepository userRepository, AuthenticationSettings authenticationSettings, IIdPTenantRepository idPTenantRepository, ILogger<AcquireTokenCommandHandler> logger)
    {
        _userRepository = userRepository;
        _authenticationSettings = authenticationSettings;
        _idPTenantRepository = idPTenantRepository;
        _logger = logger;
    }

    /// <inheritdoc />
    public async Task<AcquireTokenResponse> Handle(AcquireTokenCommand request, CancellationToken cancellationToken)
    {
        // The checks run in this order, and the first failure throws with that field's name. An
        // empty or whitespace-only identifier counts as missing.
        if (request.Request == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request));
        }

        if (string.IsNullOrWhiteSpace(request.Request.UserUniqueIdentifier))
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.UserUniqueIdentifier));
        }

        if (request.Request.IdentityProviderTenantId == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.IdentityProviderTenantId));
        }

        if (request.Request.UserName == null)
        {
            throw new RequiredPropertyIsNullException(nameof(request.Request.UserName));
        }

        // A null result here is not an error; it selects the path for a user who is not stored
        // yet.
        var user = await _userRepository.GetIdPUserAndCurrentUserAsync(request.Request.IdentityProviderTenantId.Value, request.Request.UserUniqueIdentifier);

        var idPTenant = await _idPTenantRepository.GetIdPTenantByIdPTenantIdAsync(request.Request.IdentityProviderTenantId.Value);

        // A missing tenant fails even when the user lookup found an account, because both token
        // paths need idPTenant.TenantId.
        if (idPTenant == null)
        {
            _logger.LogWarning("IDP Tenant not found.");
            throw new RequiredPropertyIsNullException("IDP Tenant is null.");
        }

        if (user == null)
        {
            // For a user who is not stored, the token is built straight from request values. The
            // token settings are parsed from the authentication configuration on every call.
            var userToken = TokenService.GenerateToken(_authenticationSettings.TryParseConfiguration<InternalTokenConfiguration>(), idPTenant.TenantId.ToString(), request.Request.UserUniqueIdentifier, request.Request.UserName, request.Request.Groups);
            _logger.LogInformation("User was null, new token generated for user: {UserName}", request.Request.UserName);
            return new AcquireTokenResponse
            {
                BearerToken = userToken
            };
        }

        // For a stored user, the stored UserUniqueIdentifier and UserName are used, so the
        // request's UserName is ignored; only Groups still comes from the request.
        var token = TokenService.GenerateToken(_authenticationSettings.TryParseConfiguration<InternalTokenConfiguration>(), idPTenant.TenantId.ToString(), user.UserUniqueIdentifier.ToString(), user.UserName, request.Request.Groups);
        _logger.LogInformation("Token succesfully retrieved for user: {UserName}", user.UserName);
        return new AcquireTokenResponse
        {
            BearerToken = token
        };
    }
}
