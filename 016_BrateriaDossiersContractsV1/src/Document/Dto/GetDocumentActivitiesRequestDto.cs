/*
 * Requests a dossier's document activities, optionally narrowed to one document and a start time.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record GetDocumentActivitiesRequestDto
{
    /// <summary>
    /// Required cannot fail on a non-nullable int: missing dossierId becomes 0.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }
    
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
    
    [JsonPropertyName("fromTimestamp")]
    public DateTime? FromTimestamp { get; set; }
}
