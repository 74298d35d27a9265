/*
 * Pairs a dossier document id with a JSON payload carried as a string, and both must be present to
 * pass validation.
 */
namespace Brateria.Files.Contracts.V1.File.Dto;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

public record JsonItemDto
{
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }
    
    [Required]
    [JsonPropertyName("jsonData")]
    public string? JsonData { get; set; }
}
