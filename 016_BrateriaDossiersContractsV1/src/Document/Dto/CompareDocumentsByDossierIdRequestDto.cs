using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CompareDocumentsByDossierIdRequestDto
{
    /// <summary>
    /// The dossier whose documents are compared with each other.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }
}
