/*
 * Converts a contract NotificationType into the database NotificationType; NotificationTypeCreator
 * does the opposite conversion. Only AddedToDossier, DeadlineExpired and StateExpired are mapped,
 * each to the member of the same name. Any other value throws NotSupportedException, so a member
 * added to the contract enum needs a case here and in the reverse creator. The work is synchronous
 * and is wrapped in a completed ValueTask.
 */
using Brateria.Common.Crosscutting.Attributes.ServiceLifetime;
using Brateria.Common.Crosscutting.Interfaces;
using Brateria.Users.Contracts.V1.Notification.Dto;
using Brateria.Users.Contracts.V1.Notification.Enums;
using Brateria.Users.DbModel;

namespace Brateria.Users.V1.Notification.Creators
{
    [ScopedLifetime]
    public class CreateNotificationTypeCreator : ICreator<Contracts.V1.Notification.Enums.NotificationType, DbModel.NotificationType>
    {
        public ValueTask<DbModel.NotificationType> CreateAsync(Contracts.V1.Notification.Enums.NotificationType source)
        {
            DbModel.NotificationType response;

            // The mapping goes by enum member rather than by numeric cast, so the two enums do not
            // need matching underlying values.
            switch (source)
            {
                case Contracts.V1.Notification.Enums.NotificationType.AddedToDossier:
                    response = DbModel.NotificationType.AddedToDossier;
                    break;
                case Contracts.V1.Notification.Enums.NotificationType.DeadlineExpired:
                    response = DbModel.NotificationType.DeadlineExpired;
                    break;
                case Contracts.V1.Notification.Enums.NotificationType.StateExpired:
                    response = DbModel.NotificationType.StateExpired;
                    break;
                // This also catches undefined values produced by casting an integer to the enum.
                default:
                    throw new NotSupportedException($"NotificationType {source} is unknown");
            }

            // The result is computed synchronously, so it is wrapped in a completed ValueTask.
            return ValueTask.FromResult(response);
        }
    }
}
