/*
 * Gives the group to delete by Guid; an omitted "groupId" deserializes as Guid.Empty.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Users.Contracts.V1.Group.Dto;

public record DeleteGroupRequestDto
{
    [Required]
    [JsonPropertyName("groupId")]
    public Guid GroupId { get; set; }
}
