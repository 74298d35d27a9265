/*
 * Request body pairing one dossier ID with the external user IDs to assign to it.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public class AssignUsersToDossierRequestDto
{
    /// <summary>
    /// Required rejects only a null list, so an empty list still passes validation.
    /// </summary>
    [Required]
    [JsonPropertyName("userExternalId")]
    public IEnumerable<Guid>? UserExternalIds { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
}
