using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Dto;

/// <summary>
/// DTO for a response from creating a user (or updating an existing one).
/// </summary>
public record CreateUserResponseDto
{
    /// <summary>
    /// The ID of the user in the external system.
    /// </summary>
    [Required]
    [JsonPropertyName("externalUserId")]
    public Guid? ExternalUserId { get; set; }
}
