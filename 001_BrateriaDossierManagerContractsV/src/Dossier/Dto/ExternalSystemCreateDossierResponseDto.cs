using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

/// <summary>
/// DossierId is nullable, so a response without an ID serializes it as null.
/// </summary>
public record ExternalSystemCreateDossierResponseDto
{
    /// <summary>
    ///     (required) ID of dossier from Workflow Tower that has been started after this dossier was created
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
}
