/*
 * Wraps a list of user records and reports their summed new-notification counts.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.User.Dto;

public sealed record GetUsersByIdpUserResponseDto
{
    [Required]
    [JsonPropertyName("users")]
    public IEnumerable<UserResponseDto>? Users { get; set; } = null!;

    /// <summary>
    /// Computed on each read, not stored: two users with counts 2 and 3 give 5, and a null list
    /// gives 0.
    /// </summary>
    [Required]
    [JsonPropertyName("totalNewNotifications")]
    public int TotalNewNotifications => Users?.Sum(x => x.NumberOfNewNotifications) ?? 0;
}
