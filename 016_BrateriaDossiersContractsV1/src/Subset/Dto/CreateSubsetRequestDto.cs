/*
 * Request body for creating a named subset in a dossier; [Required] rejects an absent dossierId
 * and an absent, empty or whitespace-only subsetName.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Subset.Dto;

public record CreateSubsetRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("subsetName")]
    public string? SubsetName { get; set; }
}
