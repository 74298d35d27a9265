/*
 * Returns the user's integer id under JSON key "userId", nullable but marked Required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.User.Dto;

public record CreateUserResponseDto
{
    [Required]
    [JsonPropertyName("userId")]
    public int? UserId { get; set; }
}
