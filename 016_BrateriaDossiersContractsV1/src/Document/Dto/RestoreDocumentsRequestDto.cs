/*
 * Asks to restore a set of documents within one dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class RestoreDocumentsRequestDto
{
    /// <summary>
    /// This property has no required keyword, so it may be left out at construction; only
    /// [Required] validation catches a null.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("documentIds")]
    public required IEnumerable<Guid> DocumentIds { get; set; }
}
