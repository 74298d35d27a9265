using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;

/// <summary>
/// Tags is nullable so [Required] can flag null. An empty array still passes.
/// </summary>
public record GetTagsResponseDto
{
    /// <summary>
    /// The tags in the dataset
    /// </summary>
    [Required]
    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; }
}
