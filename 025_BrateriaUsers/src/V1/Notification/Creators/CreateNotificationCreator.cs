using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Enums;
using NotificationType = Brateria.Users.DbModel.NotificationType;

namespace Brateria.Users.V1.Notification.Creators;

/// <summary>
/// Creator class used for creating model classes used to communicate with the data layer.
/// This class is used to create a <see cref="DbModel.Notification"/> from a <see cref="CreateNotificationRequestDto"/>.
/// </summary>
[ScopedLifetime]
internal sealed class CreateNotificationCreator : ICreator<CreateNotificationRequestDto, DbModel.Notification>
{
    private readonly ICreator<Contracts.V1.Notification.Enums.NotificationType, NotificationType> _notificationTypeCreator;

    /// <summary>
    /// Initializes a new instance of the <see cref="CreateNotificationCreator"/> class
    /// </summary>
    /// <param name="notificationTypeCreator">Creator to create an <see cref="NotificationType"/> from the request model <see cref="CreateNotificationRequestDto.Type"/></param>
    public CreateNotificationCreator(ICreator<Contracts.V1.Notification.Enums.NotificationType, NotificationType> notificationTypeCreator)
    {
        _notificationTypeCreator = notificationTypeCreator;
    }

    /// <inheritdoc />
    public async ValueTask<DbModel.Notification> CreateAsync(CreateNotificationRequestDto source)
    {
        // The contract type is converted to the storage type by a separate creator.
        var notificationType = await _notificationTypeCreator.CreateAsync(source.Type);

        // A new notification always starts unread.
        return new DbModel.Notification
        {
            IsRead = false,
            Message = source.Message,
            UserId = source.UserId,
            TimeStamp = source.TimeStamp,
            NotificationType = notificationType
        };
    }
}
