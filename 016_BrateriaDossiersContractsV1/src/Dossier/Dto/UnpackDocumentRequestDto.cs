/*
 * Request contract for unpacking one stored document, naming its tenant, document, dossier, file,
 * workflow, account, project and transaction. Each required member is nullable, so validation
 * rejects any the JSON omits.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Dto;

public record UnpackDocumentRequestDto
{
    [Required]
    [JsonPropertyName("externalTenantId")]
    public Guid? ExternalTenantId { get; set; }
    
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
    
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public int? DossierDocumentId { get; set; }
    
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    /// <summary>
    /// For strings, Required also rejects empty or whitespace values by default.
    /// </summary>
    [Required] 
    [JsonPropertyName("filePath")]
    public string? FilePath { get; set; }
    
    [Required] 
    [JsonPropertyName("originalFileName")]
    public string? OriginalFileName { get; set; }
    
    [Required]
    [JsonPropertyName("workflowId")]
    public int? WorkflowId { get; set; }

    [Required] 
    [JsonPropertyName("accountId")]
    public int? AccountId { get; set; }
    
    [Required] 
    [JsonPropertyName("projectId")]
    public int? ProjectId { get; set; }
    
    [Required] 
    [JsonPropertyName("transactionId")]
    public Guid? TransactionId { get; set; }
    
    /// <summary>
    /// SubsetId and MetadataFields are the only optional members, and null passes.
    /// </summary>
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }
    
    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }

}
