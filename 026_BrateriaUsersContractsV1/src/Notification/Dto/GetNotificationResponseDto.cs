/*
 * One notification as shown to its user, with its read flag, time stamp and type.
 */
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.Notification.Enums;

namespace Brateria.Users.Contracts.V1.Notification.Dto;

public record GetNotificationResponseDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [JsonPropertyName("isRead")]
    public bool IsRead { get; set; }

    /// <summary>
    /// System.Text.Json writes this DateTime in ISO 8601 form.
    /// </summary>
    [JsonPropertyName("timeStamp")]
    public DateTime TimeStamp { get; set; }

    /// <summary>
    /// Without a JsonStringEnumConverter, System.Text.Json writes this enum as its number.
    /// </summary>
    [JsonPropertyName("type")]
    public NotificationType Type { get; set; }
}
