/*
 * JSON request body for creating a dossier. Validation requires a name, a deadline and a workflow
 * id. The applicant name, export workflow and case id may be left out.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

public sealed record CreateDossierRequestDto
{
    [Required]
    [JsonPropertyName("dossierName")]
    public string DossierName { get; set; }

    [JsonPropertyName("applicantName")]
    public string ApplicantName { get; set; }
    
    /// <summary>
    /// The type is nullable so that Required fails when the deadline is missing, instead of letting
    /// it default to DateOnly.MinValue.
    /// </summary>
    [Required]
    [JsonPropertyName("deadline")]
    public DateOnly? Deadline { get; set; }

    [Required]
    [JsonPropertyName("workflowId")]
    public Guid? WorkflowId { get; set; }

    [JsonPropertyName("exportWorkflowId")]
    public Guid? ExportWorkflowId { get; set; }

    [JsonPropertyName("caseId")]
    public string? CaseId { get; set; }
}
