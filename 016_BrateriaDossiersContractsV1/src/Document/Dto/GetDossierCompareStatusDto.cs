namespace Brateria.Dossiers.Contracts.V1.Document.Dto {

  /// <summary>
  /// Get dossier compare status
  /// </summary>
  public record GetDossierCompareStatusDto {
    /// <summary>
    /// All documents have been compared.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("allDocumentsCompared")]
    public bool AllDocumentsCompared { get; set; }
  }
}
