/*
 * Returns the created group's identifier under JSON key "groupId".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Group.Dto;

public record CreateGroupResponseDto
{
    [Required]
    [JsonPropertyName("groupId")]
    public Guid? GroupId { get; set; }
}
