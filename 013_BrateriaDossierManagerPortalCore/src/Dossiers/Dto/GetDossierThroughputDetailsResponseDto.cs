using GetDossierManagementInformationMetricResponseDto = Brateria.Dossiers.Contracts.V1.Dossier.Dto.GetDossierManagementInformationMetricResponseDto;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Dto;

/// <summary>
/// Represents the response returned when requesting the throughput details of a dossier.
/// </summary>
public sealed record GetDossierThroughputDetailsResponseDto
{
    /// <summary>
    /// Gets or initializes the dossier number.
    /// </summary>
    [JsonPropertyName("dossiernummer")]
    public required int DossierNumber { get; init; }

    /// <summary>
    /// Gets or initializes the dossier name.
    /// </summary>
    [JsonPropertyName("dossiernaam")]
    public required string DossierName { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the creation date of the dossier in UTC.
    /// </summary>
    [JsonPropertyName("aanmaakdatum")]
    public DateTime? CreatedAtUtc { get; init; }

    /// <summary>
    /// Gets or initializes the start date of the dossier in UTC.
    /// </summary>
    [JsonPropertyName("startmoment")]
    public DateTime? StartedAtUtc { get; init; }

    /// <summary>
    /// Gets or initializes the end date of the dossier in UTC.
    /// </summary>
    [JsonPropertyName("eindmoment")]
    public DateTime? EndedAtUtc { get; init; }

    /// <summary>
    /// Gets or initializes the deadline of the dossier.
    /// </summary>
    [JsonPropertyName("deadline")]
    public DateOnly? Deadline { get; init; }

    /// <summary>
    /// Gets or initializes the current status of the dossier.
    /// </summary>
    [JsonPropertyName("actueleStatus")]
    public string CurrentStatus { get; init; } = string.Empty;

    /// <summary>
    /// Gets or initializes the total throughput time of the dossier in seconds.
    /// </summary>
    [JsonPropertyName("totaleDoorlooptijdSeconden")]
    public long? TotalThroughputSeconds { get; init; }

    /// <summary>
    /// Gets or initializes an additional comment regarding the dossier.
    /// </summary>
    [JsonPropertyName("opmerking")]
    public string? Comment { get; init; }

    /// <summary>
    /// Gets or initializes the management information metric of the dossier.
    /// </summary>
    [JsonPropertyName("metric")]
    public GetDossierManagementInformationMetricResponseDto? Metric { get; init; }

    /// <summary>
    /// Gets or initializes the management information snapshots of the dossier.
    /// </summary>
    [JsonPropertyName("momentopname")]
    public IEnumerable<GetDossierManagementInformationSnapshotResponseDto> Snapshots { get; init; } =
        [];

    /// <summary>
    /// Gets or initializes the status history entries of the dossier.
    /// </summary>
    [JsonPropertyName("statusregels")]
    public IEnumerable<GetDossierThroughputStatusHistoryResponseDto> StatusRows { get; init; } = [];
}
