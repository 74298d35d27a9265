/*
 * Result of creating a user: the new user's integer id, serialised as userId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.User.Dto;

public record CreateUserResponseDto
{
    [Required]
    [JsonPropertyName("userId")]
    public int? UserId { get; set; }
}
