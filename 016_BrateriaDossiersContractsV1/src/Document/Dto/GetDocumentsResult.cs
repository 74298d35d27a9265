using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto {
  /// <summary>
  /// Unlike the other contracts here this is a class, so two instances compare by reference, not by
  /// property values.
  /// </summary>
  public class GetDocumentsResult {
    /// <summary>
    /// List of documents
    /// </summary>
    [Required]
    [JsonPropertyName("documents")]
    public IEnumerable<GetDocumentResponseDto> Documents { get; set; }

    /// <summary>
    /// Total amount of documents in the dossier
    /// </summary>
    [Required]
    [JsonPropertyName("total")]
    public int Total { get; set; }

    /// <summary>
    /// Total amount of pages
    /// </summary>
    [Required]
    [JsonPropertyName("pageAmount")]
    public int PageAmount { get; set; }
  }
}
