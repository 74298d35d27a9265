/*
 * Response body giving the manual validation URL and a map from document id to a nullable int, so
 * any document may map to null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public sealed record ValidateDocumentsResponseDto
{
    [Required]
    [JsonPropertyName("manualValidationUrl")]
    public Uri ManualValidationUrl { get; set; } = null!;

    [Required]
    [JsonPropertyName("documentProcessIds")]
    public Dictionary<Guid, int?> DocumentProcessIds { get; set; } = null!;
}
