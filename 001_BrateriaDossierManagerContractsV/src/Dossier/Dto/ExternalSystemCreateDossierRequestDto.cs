using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Dossier.Dto;

/// <summary>
/// Deadline is a DateOnly, which System.Text.Json reads and writes as yyyy-MM-dd text, for example
/// "2025-03-23". The EXTSYS_ JSON names are spelled out exactly as given in the attributes.
/// [Required] on EXTSYS_Groups rejects only a missing or null list, so an empty array passes.
/// Required strings also fail when empty or whitespace.
/// </summary>
public record ExternalSystemCreateDossierRequestDto
{
    /// <summary>
    ///     (required) Unique identifier for the dossier
    /// </summary>
    [Required]
    [JsonPropertyName("dossierName")]
    public string DossierName { get; set; } = null!;

    /// <summary>
    ///     (required) Name to associate with the case
    /// </summary>
    [Required]
    [JsonPropertyName("applicantName")]
    public string ApplicantName { get; set; } = null!;

    /// <summary>
    ///     (required) Deadline in format: yyyy-MM-dd
    /// </summary>
    [Required]
    [JsonPropertyName("deadline")]
    public DateOnly? Deadline { get; set; }

    /// <summary>
    ///     (required) ID of a function in external system (Workflow Tower) to trigger after case has been successfully created
    /// </summary>
    [Required]
    [JsonPropertyName("workflowId")]
    public Guid? WorkflowId { get; set; }

    /// <summary>
    ///     (optional) Workflow for export in external system
    /// </summary>
    [JsonPropertyName("exportWorkflowId")]
    public Guid? ExportWorkflowId { get; set; }

    /// <summary>
    ///     (optional) Case ID
    /// </summary>
    [JsonPropertyName("caseId")]
    public string? CaseId { get; set; }

    /// <summary>
    ///     (required) Logtrust headers
    ///     Example: your_username
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_username")]
    public string EXTSYS_Username { get; init; } = null!;

    /// <summary>
    ///     (required) Logtrust headers
    ///     Example: 00000000-0000-0000-0000-000000000000
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_idPTenantId")]
    public Guid EXTSYS_IdPTenantId { get; init; }

    /// <summary>
    ///     (optional) Logtrust headers
    ///     Example: 00000000-0000-0000-0000-000000000000
    /// </summary>
    [JsonPropertyName("EXTSYS_virtualTenantId")]
    public Guid? EXTSYS_VirtualTenantId { get; init; }

    /// <summary>
    ///     (required) Logtrust headers
    ///     Example: super_grupp
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_groups")]
    public List<string> EXTSYS_Groups { get; set; } = null!;
}
