/*
 * Response carrying the what's-new text as a single string under the JSON key content.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// Content starts empty, not null.
/// </summary>
public record GetWhatsNewResponseDto
{
    /// <summary>
    /// What's new file content.
    /// </summary>
    [Required]
    [JsonPropertyName("content")]
    public string Content { get; set; } = string.Empty;
}
