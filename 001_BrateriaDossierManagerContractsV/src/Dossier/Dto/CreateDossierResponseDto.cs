/*
 * JSON response carrying the integer dossierId; Required marks the result invalid when that id is
 * null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

public sealed record CreateDossierResponseDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
}
