using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;
/// <summary>
/// [Required] on SubsetName rejects null, empty and whitespace-only strings by default, so a name
/// cannot be blanked.
/// </summary>
public record UpdateSubsetNameRequestDto
{
    /// <summary>
    /// The unique identifier of the subset to update
    /// </summary>
    [Required]
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    /// <summary>
    /// The new name for the subset
    /// </summary>
    [Required]
    [JsonPropertyName("subsetName")]
    public string? SubsetName { get; set; }
}
