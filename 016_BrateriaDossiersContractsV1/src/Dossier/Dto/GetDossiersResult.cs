/*
 * Pairs a sequence of dossier DTOs with two counters, total and pageAmount.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public class GetDossiersResult
{
    [JsonPropertyName("total")]
    public int Total { get; set; } = 0;

    [JsonPropertyName("pageAmount")]
    public int PageAmount { get; set; } = 0;

    /// <summary>
    /// Starts as an empty collection, so a fresh result serializes an empty array instead of null.
    /// </summary>
    [JsonPropertyName("dossiers")]
    public IEnumerable<GetDossierResponseDto> Dossiers { get; set; } = [];
}
