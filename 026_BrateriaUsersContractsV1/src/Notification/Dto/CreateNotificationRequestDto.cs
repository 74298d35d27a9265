using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.Users.Contracts.V1.Notification.Enums;

namespace Brateria.Users.Contracts.V1.Notification.Dto;

/// <summary>
/// Roles, when given, limits the notification to a user holding one of those role names.
/// </summary>
public record CreateNotificationRequestDto
{
    [Required]
    [JsonPropertyName("userId")]
    public Guid UserId { get; set; }

    [Required]
    [JsonPropertyName("message")]
    public string? Message { get; set; }

    [Required]
    [JsonPropertyName("type")]
    public NotificationType Type { get; set; }

    [Required]
    [JsonPropertyName("timeStamp")]
    public DateTime TimeStamp { get; set; }

    [JsonPropertyName("roles")]
    public IEnumerable<string>? Roles { get; set; }
}
