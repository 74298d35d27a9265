/*
 * Asks to re-validate a list of documents within one dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public sealed record ReValidateDocumentsRequestDto
{
    /// <summary>
    /// Starts as an empty list, so [Required] passes when the key is absent, because it checks only
    /// for null.
    /// </summary>
    [Required]
    [JsonPropertyName("documentIds")]
    public List<Guid> DocumentIds { get; set; } = [];

    [Required]
    [JsonPropertyName("dossierId")]
    public required int? DossierId { get; set; }
}
