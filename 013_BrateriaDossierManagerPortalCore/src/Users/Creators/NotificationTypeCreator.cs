/*
 * Translates the users contract's notification type enum into the portal's own NotificationType,
 * implementing the creator interface that NotificationViewModelCreator takes as a dependency.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.DossierManager.Portal.Core.Users.ViewModels;
using UserNotificationType = Brateria.Users.Contracts.V1.Notification.Enums.NotificationType;

namespace Brateria.DossierManager.Portal.Core.Users.Creators;

[ScopedLifetime]
public class NotificationTypeCreator : ICreator<UserNotificationType, NotificationType>
{
    public ValueTask<NotificationType> CreateAsync(UserNotificationType source)
    {
        // Each of the three known contract values maps to the portal value of the same name; any
        // other contract value, including an undefined number cast to the enum, throws
        // NotSupportedException with that value in the message.
        var result = source switch
        {
            UserNotificationType.UserAddedToDossier => NotificationType.UserAddedToDossier,
            UserNotificationType.DossierDeadlineExpired => NotificationType.DossierDeadlineExpired,
            UserNotificationType.DossierStateExpired => NotificationType.DossierStateExpired,
            _ => throw new NotSupportedException($"NotificationType {source} is unknown")
        };
        return new ValueTask<NotificationType>(result);
    }
}
