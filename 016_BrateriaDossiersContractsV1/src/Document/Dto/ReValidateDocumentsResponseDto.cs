using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

/// <summary>
/// Response DTO for re-validate proc documents operation
/// </summary>
public sealed record ReValidateDocumentsResponseDto
{
    /// <summary>
    /// List of document IDs that were queued for validation
    /// </summary>
    [Required]
    [JsonPropertyName("processIds")]
    public List<int> ProcessIds { get; set; } = [];

    /// <summary>
    /// URL where the user can manually validate the procedure in Logius
    /// </summary>
    [Required]
    [JsonPropertyName("manualValidationUrl")]
    public Uri ManualValidationUrl { get; set; } = null!;
}
