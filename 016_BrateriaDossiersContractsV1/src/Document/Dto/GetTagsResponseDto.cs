/*
 * Returns tags as one JSON array named tags, with no other fields.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record GetTagsResponseDto
{
    [Required]
    [JsonPropertyName("tags")]
    public required string[] Tags { get; set; }

}
