/*
 * Builds a NotificationViewModel from a notification response by delegating the type translation
 * to an injected creator and copying the remaining fields.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using Brateria.Users.Contracts.V1.Notification.Dto;
using UserNotificationType = Brateria.Users.Contracts.V1.Notification.Enums.NotificationType;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
public class NotificationViewModelCreator : ICreator<GetNotificationResponseDto, NotificationViewModel>
{
    private readonly ICreator<UserNotificationType, NotificationType> _notificationTypeCreator;

    public NotificationViewModelCreator(ICreator<UserNotificationType, NotificationType> notificationTypeCreator)
    {
        _notificationTypeCreator = notificationTypeCreator;
    }

    public async ValueTask<NotificationViewModel> CreateAsync(GetNotificationResponseDto source)
    {
        // The type is translated before the model is built, so a creator failure, such as
        // NotificationTypeCreator's NotSupportedException for an unknown type, ends the call with
        // no model returned.
        var type = await _notificationTypeCreator.CreateAsync(source.Type);
        
        // A null Message becomes an empty string, so the view model never carries a null message;
        // the other fields are copied unchanged.
        return new NotificationViewModel
        {
            Id = source.Id,
            Message = source.Message ?? "",
            IsRead = source.IsRead,
            TimeStamp = source.TimeStamp,
            NotificationType = type
        };
    }
}
