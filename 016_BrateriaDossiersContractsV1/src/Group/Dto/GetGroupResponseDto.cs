/*
 * JSON response identifying a group by both a Guid externalId and an integer id, both marked
 * required.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Group.Dto;

public class GetGroupResponseDto
{
    [JsonPropertyName("externalId")]
    [Required]
    public Guid ExternalId { get; set; }

    [JsonPropertyName("id")]
    [Required]
    public int Id { get; set; }
}
