using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.Notification.Dto;

namespace Brateria.Users.Contracts.V1.Notification.Query;

/// <summary>
/// One page of the user's notifications and the user's total number of notifications.
/// </summary>
public record GetNotificationsResult
{
    [JsonPropertyName("notifications")]
    public IEnumerable<GetNotificationResponseDto> Notifications { get; set; } = [];

    [JsonPropertyName("pageAmount")]
    public int PageAmount { get; set; }

    [JsonPropertyName("total")]
    public int Total { get; set; }
}
