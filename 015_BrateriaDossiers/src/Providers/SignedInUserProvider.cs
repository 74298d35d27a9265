using Brateria.Dossiers.Domain.Abstractions;
using Brateria.Dossiers.Domain.Entities;

namespace Brateria.Dossiers.Providers;

using System.IO;
using Common.Crosscutting.Attributes.ServiceLifetime;
using Core.Providers;

/// <summary>
/// Scoped, so each request resolves the user from its own claims and repository.
/// </summary>
[ScopedLifetime]
internal sealed class SignedInUserProvider : ISignedInUserProvider
{
    private readonly IAuthenticatedCustomClaimsProvider _authenticatedCustomClaimsProvider;
    private readonly IUserRepository _userRepository;

    public SignedInUserProvider(IAuthenticatedCustomClaimsProvider authenticatedCustomClaimsProvider, IUserRepository userRepository)
    {
        _authenticatedCustomClaimsProvider = authenticatedCustomClaimsProvider;
        _userRepository = userRepository;
    }

    /// <summary>
    /// Retrieves the user based on the claims. In case there is no user row for this user, the data consistency is invalid, which results in an exception.
    /// </summary>
    /// <exception cref="InvalidDataException"></exception>
    /// <exception cref="ArgumentNullException"></exception>
    public async ValueTask<User> GetAsync()
    {
        var userCustomClaims = _authenticatedCustomClaimsProvider.GetUserClaims();
        // Both claims are needed for the lookup below; a token that carries only one of them is
        // rejected before any database call.
        if (!userCustomClaims.VirtualTenantId.HasValue || !userCustomClaims.UserExternalId.HasValue)
        {
            throw new InvalidDataException("No ExternalTenantId or ExternalUserId present");
        }

        var user = await _userRepository.GetUserByExternalUserIdAsync(userCustomClaims.VirtualTenantId.Value, userCustomClaims.UserExternalId.Value);
        if (user == null)
        {
            // A missing row means the claims point at a user the database does not know, so the
            // request fails here instead of returning null to callers.
            throw new ArgumentNullException("User does not exist in database");
        }

        return user;
    }
}
