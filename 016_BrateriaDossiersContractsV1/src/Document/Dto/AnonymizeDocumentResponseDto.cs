/*
 * Response carrying a process id, serialized as processId, which may be null.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record AnonymizeDocumentResponseDto
{
    [JsonPropertyName("processId")]
    public int? ProcessId { get; set; }
}
