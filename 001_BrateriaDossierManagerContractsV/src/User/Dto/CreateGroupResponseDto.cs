using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Dto;

/// <summary>
/// DTO for a response from creating a group (or updating an existing one).
/// </summary>
public record CreateGroupResponseDto
{
    /// <summary>
    /// The ID of the group in the external system.
    /// </summary>
    [Required]
    [JsonPropertyName("externalGroupId")]
    public Guid? ExternalGroupId { get; set; }
}
