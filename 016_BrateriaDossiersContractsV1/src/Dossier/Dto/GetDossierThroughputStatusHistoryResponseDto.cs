/*
 * One status period of a dossier. The id, status text and start must be set at construction, while
 * End, DurationSeconds and Comment may be null.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public sealed record GetDossierThroughputStatusHistoryResponseDto
{
    [JsonPropertyName("statusHistoryId")]
    public required Guid StatusHistoryId { get; init; }

    [JsonPropertyName("status")]
    public required string Status { get; init; } = string.Empty;

    [JsonPropertyName("start")]
    public required DateTime Start { get; init; }

    [JsonPropertyName("einde")]
    public DateTime? End { get; init; }

    [JsonPropertyName("duurSeconden")]
    public long? DurationSeconds { get; init; }

    [JsonPropertyName("opmerking")]
    public string? Comment { get; init; }
}
