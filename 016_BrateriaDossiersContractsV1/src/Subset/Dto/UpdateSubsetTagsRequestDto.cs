using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// [Required] fails only for a null Tags. An empty array passes, and individual elements are not
/// validated.
/// </summary>
public record UpdateSubsetTagsRequestDto
{
    /// <summary>
    /// The unique identifier of the subset to update
    /// </summary>
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    /// <summary>
    /// The new tags for the subset
    /// </summary>
    [Required]
    [JsonPropertyName("tags")]
    public string[]? Tags { get; set; }
}
