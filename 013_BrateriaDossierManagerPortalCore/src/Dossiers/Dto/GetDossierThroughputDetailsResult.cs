using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Dto;

/// <summary>
/// The wrapped dossier management information response for the throughput page.
/// </summary>
public sealed class GetDossierThroughputDetailsResult
{
    /// <summary>
    /// Gets or sets the total number of dossiers.
    /// </summary>
    [JsonPropertyName("total")]
    public int Total { get; set; }

    /// <summary>
    /// Gets or sets the amount of pages.
    /// </summary>
    [JsonPropertyName("pageAmount")]
    public int PageAmount { get; set; }

    /// <summary>
    /// Gets or sets the dossier throughput rows.
    /// </summary>
    [JsonPropertyName("dossiers")]
    public IEnumerable<GetDossierThroughputDetailsResponseDto> Dossiers { get; set; } = [];
}
