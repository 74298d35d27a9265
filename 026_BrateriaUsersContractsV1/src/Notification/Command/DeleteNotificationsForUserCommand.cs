/*
 * Command body that names a user and the notification ids to delete for that user; the response
 * lists the deleted ids.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.Notification.Dto;
using MediatR;

namespace Brateria.Users.Contracts.V1.Notification.Command;

public record DeleteNotificationsForUserCommand : IRequest<DeleteNotificationsForUserResponse>
{
    /// <summary>
    /// Required has no effect on a non-nullable Guid, so a missing userId deserializes as
    /// Guid.Empty.
    /// </summary>
    [Required]
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }

    /// <summary>
    /// Null when the key is absent from the body.
    /// </summary>
    [Required]
    [JsonPropertyName("notificationIds")]
    public IReadOnlyCollection<Guid>? NotificationIds { get; set; }
}
