/*
 * One dossier row on a throughput details page, the element type of
 * GetDossierThroughputDetailsResult.Dossiers. Number and name must be set at construction. Times,
 * deadline, total duration and comment may be null, and StatusRows defaults to an empty list.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public sealed record GetDossierThroughputDetailsResponseDto
{
    [JsonPropertyName("dossiernummer")]
    public required int DossierNumber { get; init; }

    [JsonPropertyName("dossiernaam")]
    public required string DossierName { get; init; } = string.Empty;

    [JsonPropertyName("aanmaakdatum")]
    public DateTime? CreatedAtUtc { get; init; }

    [JsonPropertyName("startmoment")]
    public DateTime? StartedAtUtc { get; init; }

    [JsonPropertyName("eindmoment")]
    public DateTime? EndedAtUtc { get; init; }

    [JsonPropertyName("deadline")]
    public DateOnly? Deadline { get; init; }

    [JsonPropertyName("actueleStatus")]
    public string CurrentStatus { get; init; } = string.Empty;

    /// <summary>
    /// Stored as seconds in a long, the same unit as DurationSeconds on each status row.
    /// </summary>
    [JsonPropertyName("totaleDoorlooptijdSeconden")]
    public long? TotalThroughputSeconds { get; init; }

    [JsonPropertyName("opmerking")]
    public string? Comment { get; init; }

    [JsonPropertyName("statusregels")]
    public IEnumerable<GetDossierThroughputStatusHistoryResponseDto> StatusRows { get; init; } = [];
}
