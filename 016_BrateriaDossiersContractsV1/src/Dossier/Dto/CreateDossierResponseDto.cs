/*
 * Response carrying the integer ID of the created dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record CreateDossierResponseDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
}
