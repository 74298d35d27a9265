/*
 * Builds a UserViewModel from a user response. It checks the required name and identifiers, then
 * converts the optional virtual tenant through an injected tenant creator. That conversion is
 * awaited before the model is built, so the tenant creator's validation failures propagate out of
 * this method.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Exceptions;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
internal sealed class UserViewModelCreator : ICreator<UserResponseDto, UserViewModel>
{
    private readonly ICreator<GetVirtualTenantResponseDto, TenantViewModel> _tenantViewModelCreator;
    
    public UserViewModelCreator(ICreator<GetVirtualTenantResponseDto, TenantViewModel> tenantViewModelCreator)
    {
        _tenantViewModelCreator = tenantViewModelCreator;
    }

    public async ValueTask<UserViewModel> CreateAsync(UserResponseDto source)
    {
        // A missing UserName, ExternalUserId or UserLoginAccountId throws
        // RequiredPropertyIsNullException, checked in that order, before the tenant is touched.
        if (source.UserName is null) throw new RequiredPropertyIsNullException(nameof(source.UserName));
        if (!source.ExternalUserId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.ExternalUserId));
        if (!source.UserLoginAccountId.HasValue) throw new RequiredPropertyIsNullException(nameof(source.UserLoginAccountId));

        // A null VirtualTenant leaves Tenant null. A present one must pass the injected creator's
        // checks; with TenantViewModelCreator, a tenant lacking its id makes the whole user
        // conversion throw.
        TenantViewModel? tenantViewModel = null;
        if (source.VirtualTenant is not null)
        {
            tenantViewModel = await _tenantViewModelCreator.CreateAsync(source.VirtualTenant);
        }
        
        // The role flags, ExternalTenantId and NumberOfNewNotifications are copied as given,
        // without checks.
        return new UserViewModel
        {
            UserName = source.UserName,
            ExternalUserId = source.ExternalUserId.Value,
            ExternalTenantId = source.ExternalTenantId,
            IsTenantAdministrator = source.IsTenantAdministrator,
            IsTenantCoordinator = source.IsTenantCoordinator,
            IsTenantHandler = source.IsTenantHandler,
            IsReadOnly = source.IsReadOnly,
            UserLoginAccountId = source.UserLoginAccountId.Value,
            Tenant = tenantViewModel,
            NumberOfNewNotifications = source.NumberOfNewNotifications
        };
    }
}
