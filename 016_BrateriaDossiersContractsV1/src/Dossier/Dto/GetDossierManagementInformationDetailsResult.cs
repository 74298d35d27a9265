namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

/// <summary>
/// Dossiers starts as an empty collection, so a result with nothing loaded enumerates as empty
/// rather than null.
/// </summary>
public sealed class GetDossierManagementInformationDetailsResult
{
    /// <summary>
    /// Alle Dossiers aus der Partitionierung, nicht die zum laden verfügbar sind
    /// </summary>
    public int Total { get; set; }
    /// <summary>
    /// Anzahl an Seiten
    /// </summary>
    public int PageAmount { get; set; }
    /// <summary>
    /// Aktuell geladenen Dossiers
    /// </summary>
    public IEnumerable<GetDossierManagementInformationDetailsResponseDto> Dossiers { get; set; } = [];
}
