using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// FileContent must be set before use. Its stream is disposed by the consumer, not by this record.
/// </summary>
public record GetUserManualDto
{
    /// <summary>
    /// The file content.
    /// </summary>
    [Required]
    [JsonPropertyName("fileContent")]
    public Stream FileContent { get; set; } = null!;
    
    /// <summary>
    /// The file's name.
    /// </summary>
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; } = string.Empty;
}
