using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// FileContent is an open Stream. This class does not implement IDisposable, so whoever writes the
/// stream out must dispose it.
/// </summary>
public class GetDocumentFileResponseDto
{
    /// <summary>
    /// Name of the file, with its extension.
    /// </summary>
    [Required]
    [JsonPropertyName("fileName")]
    public string FileName { get; set; }
    
    /// <summary>
    /// The file details.
    /// </summary>
    [Required]
    [JsonPropertyName("fileContent")]
    public Stream FileContent { get; set; }
    
    /// <summary>
    /// Type of the file.
    /// </summary>
    [Required]
    [JsonPropertyName("contentType")]
    public string ContentType { get; set; }
}
