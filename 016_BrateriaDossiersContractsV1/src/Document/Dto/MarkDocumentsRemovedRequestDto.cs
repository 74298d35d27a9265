/*
 * Asks to mark a set of documents in one dossier as removed, with an optional reason and comment.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class MarkDocumentsRemovedRequestDto
    {
    /// <summary>
    /// A nullable int marked both required and [Required]: it must be set, and validation rejects
    /// an explicit null.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public required int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("documentIds")]
    public required IEnumerable<Guid> DocumentIds { get; set; }

    [JsonPropertyName("refusalGround")]
    public string? RefusalGround { get; set; }

    [JsonPropertyName("comment")]
    public string? Comment { get; set; }

    /// <summary>
    /// Stays false when the key is omitted from the JSON.
    /// </summary>
    [JsonPropertyName("detachChildren")]
    public bool DetachChildren { get; set; }
}
