/*
 * Returns the database user for the current request. It reads the tenant and user external ids
 * from the authenticated claims and looks that pair up through the user repository. It throws
 * instead of returning null.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Core.Providers;
using Brateria.Files.DbModel;
using Brateria.Files.Repository;

namespace Brateria.Files.Providers;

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

    public async ValueTask<User> GetAsync()
    {
        var customClaims = _authenticatedCustomClaimsProvider.GetUserClaims();

        // Both claim values must be present. If either is null, the method throws before any
        // database call.
        if (customClaims.VirtualTenantId is null || customClaims.UserExternalId is null)
        {
            throw new InvalidDataException("No ExternalTenantId or ExternalUserId present");
        }
        
        // The user is matched on tenant and user external id together, so the same user id under
        // another tenant does not match.
        var user = await _userRepository.GetUserByExternalUserIdAsync(customClaims.VirtualTenantId.Value, customClaims.UserExternalId.Value);

        // A claim pair with no stored user throws, so callers of GetAsync always get a non-null
        // User or an exception.
        if (user is null)
        {
            throw new ArgumentNullException("User is does not exist in database");
        }

        return user;
    }
}
