/*
 * Identifies a file to delete by its dossier and the file's external reference Guid.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public sealed record DeleteFileRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    [Required]
    [JsonPropertyName("externalReferenceId")]
    public Guid ExternalReferenceId { get; set; }
};
