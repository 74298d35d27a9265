/*
 * Builds a GetNotificationResponseDto from a database notification. Message, Id, IsRead and
 * TimeStamp are copied as they are. The notification type goes through the injected
 * database-to-contract type creator, so any exception that creator throws propagates out of this
 * method.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Notification.Dto;

namespace Brateria.Users.V1.Notification.Creators;

[ScopedLifetime]
internal sealed class NotificationCreator : ICreator<Brateria.Users.DbModel.Notification, GetNotificationResponseDto>
{
    /// <summary>
    /// Holds the database-to-contract enum converter that this creator delegates to.
    /// </summary>
    private readonly ICreator<Brateria.Users.DbModel.NotificationType, Contracts.V1.Notification.Enums.NotificationType> _notificationTypeCreator;

    public NotificationCreator(ICreator<DbModel.NotificationType, Contracts.V1.Notification.Enums.NotificationType> notificationTypeCreator)
    {
        _notificationTypeCreator = notificationTypeCreator;
    }

    public async ValueTask<GetNotificationResponseDto> CreateAsync(Brateria.Users.DbModel.Notification source)
    {
        // Any type value that the converter does not handle throws here, before the DTO is built.
        var type = await _notificationTypeCreator.CreateAsync(source.NotificationType);

        // Only these five members are set on the DTO.
        return new GetNotificationResponseDto
        {
            Message = source.Message,
            Id = source.Id,
            IsRead = source.IsRead,
            TimeStamp = source.TimeStamp,
            Type = type
        };
    }
}
