using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.User.Dto;

/// <summary>
/// DTO for a request to delete a group.
/// </summary>
public record DeleteGroupRequestDto
{
    /// <summary>
    /// The ID of the group in Brateria
    /// </summary>
    [Required]
    [JsonPropertyName("groupId")]
    public Guid GroupId { get; set; }
}
