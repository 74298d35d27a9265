/*
 * Wraps activity records in a list initialized empty rather than null.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record GetDocumentActivitiesResponseDto
{
    [JsonPropertyName("activities")]
    public List<GetDocumentActivityDto> Activities { get; set; } = new();
}
