/*
 * Request body for creating a dossier, with its name, applicant, deadline and the workflow,
 * project and account it belongs to, plus optional export targets and a case ID.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record CreateDossierRequestDto
{
    /// <summary>
    /// The length rule allows 3 to 255 characters, and Required also rejects empty or
    /// whitespace-only strings.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierName")]
    [StringLength(255, MinimumLength = 3)]
    public string? DossierName { get; set; }

    [Required]
    [JsonPropertyName("applicantName")]
    [StringLength(255, MinimumLength = 3)]
    public string? ApplicantName { get; set; }

    /// <summary>
    /// Value types are nullable so a missing field binds as null and fails Required instead of
    /// becoming a default.
    /// </summary>
    [Required]
    [JsonPropertyName("deadline")]
    public DateOnly? Deadline { get; set; }

    [Required]
    [JsonPropertyName("externalWorkflowId")]
    public int? ExternalWorkflowId { get; set; }

    [Required]
    [JsonPropertyName("projectId")]
    public int? ProjectId { get; set; }

    [Required]
    [JsonPropertyName("accountId")]
    public int? AccountId { get; set; }   

    [JsonPropertyName("exportWorkflowId")]
    public int? ExportWorkflowId { get; set; }

    [JsonPropertyName("exportProjectId")]
    public int? ExportProjectId { get; set; }

    [JsonPropertyName("exportAccountId")]
    public int? ExportAccountId { get; set; }

    [JsonPropertyName("caseId")]
    public string? CaseId { get; set; }

    /// <summary>
    /// An omitted field leaves this false.
    /// </summary>
    [JsonPropertyName("deduplicate")]
    public bool Deduplicate { get; set; } = false;
}
