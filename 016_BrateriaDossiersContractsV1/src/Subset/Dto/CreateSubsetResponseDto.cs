using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// SubsetId is nullable so that a missing value stays null and [Required] flags it, rather than
/// defaulting to an empty Guid.
/// </summary>
public record CreateSubsetResponseDto
{
    /// <summary>
    /// The unique identifier of the newly created subset
    /// </summary>
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }
}
