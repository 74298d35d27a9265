/*
 * Response contract carrying three integer identifiers; each is nullable yet marked Required, so
 * DataAnnotations validation flags any identifier left null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record GetDossierProcessSettingsResponseDto
{
    [Required]
    [JsonPropertyName("projectId")]
    public int? ProjectId { get; set; }

    [Required]
    [JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }

    [Required]
    [JsonPropertyName("accountId")]
    public int? AccountId { get; set; }
}
