/*
 * Create-group response carrying a numeric group id, serialized as groupId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public record CreateGroupResponseDto
{
    [Required]
    [JsonPropertyName("groupId")]
    public int GroupId { get; set; }
}
