using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Dto;

/// <summary>
/// Represents a status history entry within the throughput overview of a dossier.
/// </summary>
public sealed record GetDossierThroughputStatusHistoryResponseDto
{
    /// <summary>
    /// Gets or initializes the unique identifier of the status history entry.
    /// </summary>
    [JsonPropertyName("statusHistoryId")]
    public required Guid StatusHistoryId { get; init; }

    /// <summary>
    /// Gets or initializes the status name.
    /// </summary>
    [JsonPropertyName("status")]
    public required string Status { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the start date of the status.
    /// </summary>
    [JsonPropertyName("start")]
    public required DateTime Start { get; init; }

    /// <summary>
    /// Gets or initializes the end date of the status.
    /// </summary>
    [JsonPropertyName("einde")]
    public DateTime? End { get; init; }

    /// <summary>
    /// Gets or initializes the duration of the status in seconds.
    /// </summary>
    [JsonPropertyName("duurSeconden")]
    public long? DurationSeconds { get; init; }

    /// <summary>
    /// Gets or initializes an additional comment regarding the status.
    /// </summary>
    [JsonPropertyName("opmerking")]
    public string? Comment { get; init; }
}
