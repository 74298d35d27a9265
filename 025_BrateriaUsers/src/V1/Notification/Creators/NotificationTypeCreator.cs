/*
 * Converts a database NotificationType into the contract NotificationType exposed in response
 * DTOs, and NotificationCreator uses it for each notification's type. AddedToDossier,
 * DeadlineExpired and StateExpired each map to the contract member of the same name. Any other
 * value throws NotSupportedException, so a new database member needs a case here as well as in
 * CreateNotificationTypeCreator.
 */
using System;
using System.Threading.Tasks;
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Notification.Dto;

namespace Brateria.Users.V1.Notification.Creators
{
    [ScopedLifetime]
    public class NotificationTypeCreator : ICreator<Brateria.Users.DbModel.NotificationType, Contracts.V1.Notification.Enums.NotificationType>
    {
        public ValueTask<Contracts.V1.Notification.Enums.NotificationType> CreateAsync(Users.DbModel.NotificationType source)
        {
            Contracts.V1.Notification.Enums.NotificationType response;

            // Members are matched explicitly rather than cast, so the two enums can differ in
            // their numeric values.
            switch (source)
            {
                case DbModel.NotificationType.AddedToDossier:
                    response = Contracts.V1.Notification.Enums.NotificationType.AddedToDossier;
                    break;
                case DbModel.NotificationType.DeadlineExpired:
                    response = Contracts.V1.Notification.Enums.NotificationType.DeadlineExpired;
                    break;
                case DbModel.NotificationType.StateExpired:
                    response = Contracts.V1.Notification.Enums.NotificationType.StateExpired;
                    break;
                // Unknown or undefined values stop the mapping instead of falling back to a
                // default type.
                default:
                    throw new NotSupportedException($"DBNotificationType {source} is unknown");
            }

            // No asynchronous work is done; ValueTask.FromResult returns the completed result
            // without allocating a Task.
            return ValueTask.FromResult(response);
        }
    }
}
