using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

/// <summary>
/// One page of dossiers with their throughput. PageAmount is the highest zero-based page index.
/// </summary>
public sealed class GetDossierThroughputDetailsResult
{
    [JsonPropertyName("total")]
    public int Total { get; set; }

    [JsonPropertyName("pageAmount")]
    public int PageAmount { get; set; }

    [JsonPropertyName("dossiers")]
    public IEnumerable<GetDossierThroughputDetailsResponseDto> Dossiers { get; set; } = [];
}
