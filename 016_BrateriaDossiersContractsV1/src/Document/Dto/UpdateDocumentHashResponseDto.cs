/*
 * Response to a hash update, holding an optional message text.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;
 
public record UpdateDocumentHashResponseDto
{
    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
