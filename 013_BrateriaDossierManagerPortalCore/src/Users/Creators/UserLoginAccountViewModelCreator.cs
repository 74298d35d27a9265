/*
 * Builds a UserLoginAccountViewModel from a signed-in user response. It first confirms that the
 * account id, the IdP tenant id, the user name and all six role flags are present. Only then does
 * it unwrap them into the model.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.User.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
internal sealed class UserLoginAccountViewModelCreator : ICreator<GetSignedInUserResponseDto, UserLoginAccountViewModel>
{
    public ValueTask<UserLoginAccountViewModel> CreateAsync(GetSignedInUserResponseDto source)
    {
        // Nine values are checked one at a time in this order, and the first missing one stops the
        // method with RequiredPropertyIsNullException naming it. For example, a response missing
        // both UserName and IsReadOnly reports UserName. A missing role flag is treated as an
        // error, not as false.
        if (!source.UserLoginAccountId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.UserLoginAccountId));
        if (!source.IdPTenantId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IdPTenantId));
        if (source.UserName is null) throw new RequiredPropertyIsNullException(nameof(source.UserName));
        if (!source.IsGlobalAdmin.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IsGlobalAdmin));
        if (!source.IsIdpTenantAdmin.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IsIdpTenantAdmin));
        if (!source.IsTenantAdministrator.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IsTenantAdministrator));
        if (!source.IsTenantCoordinator.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IsTenantCoordinator));
        if (!source.IsTenantHandler.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IsTenantHandler));
        if (!source.IsReadOnly.HasValue) throw new RequiredPropertyIsNullException(nameof(source.IsReadOnly));
        // ExternalUserId and ExternalTenantId are the only fields copied without a check; every
        // other value is guaranteed present by the checks above, so no .Value call here can throw.
        // The model is returned as a completed ValueTask because nothing is awaited.
        return new ValueTask<UserLoginAccountViewModel>(new UserLoginAccountViewModel
            {
                UserLoginAccountId = source.UserLoginAccountId.Value,
                IdPTenantId = source.IdPTenantId.Value,
                ExternalUserId = source.ExternalUserId,
                ExternalTenantId = source.ExternalTenantId,
                UserName = source.UserName,
                IsGlobalAdmin = source.IsGlobalAdmin.Value,
                IsIdpTenantAdmin = source.IsIdpTenantAdmin.Value,
                IsTenantAdministrator = source.IsTenantAdministrator.Value,
                IsTenantCoordinator = source.IsTenantCoordinator.Value,
                IsTenantHandler = source.IsTenantHandler.Value,
                IsReadOnly = source.IsReadOnly.Value
            }
        );
    }
}
