/*
 * Carries a dossier identifier and a file name, both checked by the Required attributes, plus an
 * optional virtual tenant identifier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Files.Contracts.V1.File.Dto;

public record CleanupExportRequestDto
{
    [Required] [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    [Required] [JsonPropertyName("fileName")]
    public string? FileName { get; set; }
    
    /// <summary>
    /// Has no Required attribute, so requests may omit it.
    /// </summary>
    [JsonPropertyName("virtualTenantId")]
    public Guid? VirtualTenantId { get; set; }
}
