/*
 * Asks to recover a list of faulty documents within one dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record RecoverFaultyDocumentsRequestDto
{
    /// <summary>
    /// Both properties use required, so object initializers and System.Text.Json deserialization
    /// must supply them.
    /// </summary>
    [Required]
    [JsonPropertyName("documentIds")]
    public required List<Guid> DocumentIds { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public required int? DossierId { get; set; }
}
