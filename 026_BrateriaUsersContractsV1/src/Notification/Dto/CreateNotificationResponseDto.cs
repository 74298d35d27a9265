using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Notification.Dto;

/// <summary>
/// Id stays empty when the user holds none of the requested roles and nothing was created.
/// </summary>
public record CreateNotificationResponseDto
{
    [JsonPropertyName("id")]
    public Guid Id { get; set; }
}
