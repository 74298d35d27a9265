/*
 * Request for uploading a top-level document to a dossier. The dossier and the file are required,
 * and the subset and metadata are optional.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public record CreateDocumentRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    /// <summary>
    /// [Required] only checks that a file is present, not its size or content type.
    /// </summary>
    [Required]
    [JsonPropertyName("formFile")]
    public IFormFile? FormFile { get; set; }

    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }

    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }
}
