/*
 * Response holding, in Total, the number of a user's unread notifications.
 */
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Notification.Dto;

public record GetNumberOfUnreadNotificationsForUserResponseDto
{
    [JsonPropertyName("total")]
    public int Total { get; set; }
}
