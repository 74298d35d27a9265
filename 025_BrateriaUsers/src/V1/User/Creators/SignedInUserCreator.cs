using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.DbModel;

namespace Brateria.Users.V1.User.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer..
/// This class is used to create a <see cref="GetSignedInUserResponseDto"/> from a <see cref="IdPUser"/>.
/// </summary>
[ScopedLifetime]
internal sealed class SignedInUserCreator : ICreator<IdPUser, GetSignedInUserResponseDto>
{
    /// <inheritdoc />
    public ValueTask<GetSignedInUserResponseDto> CreateAsync(IdPUser source)
    {
        // A login account without a current user still maps, with ids left null and every tenant
        // role reported as false.
        return new ValueTask<GetSignedInUserResponseDto>(new GetSignedInUserResponseDto
        {
            UserLoginAccountId = source.Id,
            ExternalUserId = source.CurrentUser?.Id,
            ExternalTenantId = source.CurrentUser?.VirtualTenantId,
            IdPTenantId = source.IdPTenantId,
            UserName = source.UserName,
            IsGlobalAdmin = source.IsGlobalAdmin,
            IsIdpTenantAdmin = source.IsIdpTenantAdmin,
            IsTenantAdministrator = source.CurrentUser?.IsTenantAdministrator ?? false,
            IsTenantCoordinator = source.CurrentUser?.IsTenantCoordinator ?? false,
            IsTenantHandler = source.CurrentUser?.IsTenantHandler ?? false,
            IsReadOnly = source.CurrentUser?.IsReadOnly ?? false,
        });
    }
}
