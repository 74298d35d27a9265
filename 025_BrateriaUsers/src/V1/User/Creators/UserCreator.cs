/*
 * Maps a user entity to its response DTO and pulls in two extra pieces of data. If the entity
 * carries a virtual tenant, the injected tenant creator maps it; otherwise VirtualTenant stays
 * null. The count of new notifications is read from the repository for each user mapped. The user
 * name and the global admin flag come from the linked IdP user.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.User.Dto;
using Brateria.Users.Contracts.V1.VirtualTenant.Dto;
using Brateria.Users.DbModel;
using Brateria.Users.Repository;

namespace Brateria.Users.V1.User.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="UserResponseDto"/> from a <see cref="DbModel.User"/>.
/// </summary>
[ScopedLifetime]
internal sealed class UserCreator : ICreator<DbModel.User, UserResponseDto>
{
    /// <summary>
    /// Used only when the source user has a VirtualTenant attached.
    /// </summary>
    private readonly ICreator<DbModel.VirtualTenant, GetVirtualTenantResponseDto> _virtualTenantResponseDtoCreator;
    private readonly INotificationRepository _notificationRepository;

    public UserCreator(ICreator<DbModel.VirtualTenant, GetVirtualTenantResponseDto> virtualTenantResponseDtoCreator, INotificationRepository notificationRepository)
    {
        _virtualTenantResponseDtoCreator = virtualTenantResponseDtoCreator;
        _notificationRepository = notificationRepository;
    }

    /// <inheritdoc />
    public async ValueTask<UserResponseDto> CreateAsync(DbModel.User source)
    {
        GetVirtualTenantResponseDto? virtualTenant = null;

        if (source.VirtualTenant != null)
        {
            virtualTenant = await _virtualTenantResponseDtoCreator.CreateAsync(source.VirtualTenant);
        }

        // This is one repository call per mapped user, so mapping a list of 50 users makes 50
        // count calls.
        var numberOfNotifications = await _notificationRepository.GetNewNotificationsForUser(source.Id);
        // source.IdPUser is read without a null check, so it must be populated on the entity
        // passed in. ExternalUserId takes IdPUserId, and ExternalTenantId takes VirtualTenantId.
        return new UserResponseDto
        {
            UserLoginAccountId = source.Id,
            ExternalUserId = source.IdPUserId,
            ExternalTenantId = source.VirtualTenantId,
            UserName = source.IdPUser.UserName,
            IsTenantAdministrator = source.IsTenantAdministrator,
            IsTenantCoordinator = source.IsTenantCoordinator,
            IsTenantHandler = source.IsTenantHandler,
            IsReadOnly = source.IsReadOnly,
            IsGlobalAdmin = source.IdPUser.IsGlobalAdmin,
            VirtualTenant = virtualTenant,
            NumberOfNewNotifications = numberOfNotifications
        };
    }
}
