/*
 * Result of the delete command, holding the ids of the deleted notifications.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Notification.Dto;

public record DeleteNotificationsForUserResponse
{
    [JsonPropertyName("deletedNotificationIds")]
    public IReadOnlyCollection<Guid>? DeletedNotificationIds { get; set; }
}
