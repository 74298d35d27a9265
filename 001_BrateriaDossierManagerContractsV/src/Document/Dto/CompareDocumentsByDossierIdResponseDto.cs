/*
 * Reports the document-comparison job state for one dossier under fixed camelCase JSON names.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public record CompareDocumentsByDossierIdResponseDto
{
    /// <summary>
    /// Nullable plus Required makes a missing dossierId fail validation instead of defaulting to
    /// zero.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }

    [Required]
    [JsonPropertyName("jobState")]
    public CompareDocumentsJobState? JobState { get; set; }
}
