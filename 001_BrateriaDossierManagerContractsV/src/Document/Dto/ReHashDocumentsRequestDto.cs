using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// DossierId is nullable so that [Required] can reject a request that omits it instead of binding
/// 0.
/// </summary>
public record ReHashDocumentsRequestDto
{
    /// <summary>
    /// Dossier ID of which all of its documents will be re-hashed.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
}
