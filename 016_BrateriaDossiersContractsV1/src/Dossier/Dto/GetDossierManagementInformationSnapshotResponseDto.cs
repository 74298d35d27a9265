/*
 * One dated row of metric counters in the Snapshots list of a management-information details row.
 * It mirrors GetDossierManagementInformationMetricResponseDto field for field and JSON name for
 * JSON name, apart from the date property's name. All counters are non-nullable ints that default
 * to 0. Changing a JSON name here without changing it there would give the two shapes different
 * fields for the same counter.
 */
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public sealed record GetDossierManagementInformationSnapshotResponseDto
{
    /// <summary>
    /// The JSON name is datum, the same as MetricDate on the metric record.
    /// </summary>
    [JsonPropertyName("datum")]
    public DateOnly Date { get; init; }

    [JsonPropertyName("totalInNew")]
    public int TotalInNew { get; init; }

    [JsonPropertyName("totalValidationReady")]
    public int TotalValidationReady { get; init; }

    [JsonPropertyName("totalSaved")]
    public int TotalSaved { get; init; }

    [JsonPropertyName("totalError")]
    public int TotalError { get; init; }

    /// <summary>
    /// The JSON name set here is unrelated to the property name, so clients read uitval.
    /// </summary>
    [JsonPropertyName("uitval")]
    public int TotalFailure { get; init; }

    [JsonPropertyName("totalAnonymized")]
    public int TotalAnonymized { get; init; }

    [JsonPropertyName("inBehandeling")]
    public int TotalProcessingCombined { get; init; }

    [JsonPropertyName("geanonimiseerd")]
    public int TotalAnonymizedCombined { get; init; }

    [JsonPropertyName("totaal")]
    public int Total { get; init; }

    [JsonPropertyName("startAantalPaginas")]
    public int TotalStartPages { get; init; }

    [JsonPropertyName("verwijderdePaginas")]
    public int TotalRemovedPages { get; init; }

    [JsonPropertyName("overgeblevenPaginas")]
    public int TotalRemainingPages { get; init; }

    [JsonPropertyName("origineleDocumenten")]
    public int TotalOriginalDocuments { get; init; }

    [JsonPropertyName("overgeblevenDocumenten")]
    public int TotalRemainingDocuments { get; init; }

    [JsonPropertyName("ontdubbeldeDocumenten")]
    public int TotalDeduplicatedDocuments { get; init; }

    [JsonPropertyName("verwijderdeDocumenten")]
    public int TotalRemovedDocuments { get; init; }

    [JsonPropertyName("definitiefVerwijderdeDocumenten")]
    public int TotalPermanentlyDeletedDocuments { get; init; }

    /// <summary>
    /// Like every counter here, this is an int that reads 0 when the producer leaves it unset.
    /// </summary>
    [JsonPropertyName("betrokkenGebruikers")]
    public int TotalInvolvedUsers { get; init; }
}
