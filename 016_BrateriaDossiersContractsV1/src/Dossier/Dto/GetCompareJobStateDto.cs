/*
 * Carries the state of a document-comparison job; the enum is nullable so [Required] rejects a
 * payload without jobState.
 */
using static Brateria.Dossiers.Contracts.V1.Dossier.Enums.CompareDocumentsJobState;
using System.Text.Json.Serialization;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record GetCompareJobStateDto
{
    [Required]
    [JsonPropertyName("jobState")]
    public Contracts.V1.Dossier.Enums.CompareDocumentsJobState? JobState { get; set; }
}
