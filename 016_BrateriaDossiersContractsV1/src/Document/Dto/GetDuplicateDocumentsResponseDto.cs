using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto {
  /// <summary>
  /// Get duplicates documents
  /// </summary>
  public record GetDuplicateDocumentsResponseDto {
    /// <summary>
    /// The documents details
    /// </summary>
    [JsonPropertyName("documents")]
    public IEnumerable<GetDocumentResponseDto> Documents { get; set; }
  }
}
