/*
 * Request body for creating a document in a dossier. dossierId, documentHash and fileName must be
 * present, while subsetId and metadataFields are optional.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CreateDocumentRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    /// <summary>
    /// [Required] on a string rejects an empty string as well as null.
    /// </summary>
    [Required]
    [JsonPropertyName("documentHash")]
    public string? DocumentHash { get; set; }

    [Required]
    [JsonPropertyName("fileName")]
    public string? FileName { get; set; }

    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }
    
    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }
}
