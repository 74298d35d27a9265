using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// DossierId is nullable so that [Required] can reject a request that omits it instead of binding
/// 0. Because FormFile is an IFormFile, this record is bound from a multipart form rather than a
/// JSON body. MetadataFields arrives as a raw JSON string inside that form.
/// </summary>
public record ExternalSystemCreateDocumentRequestDto
{
    /// <summary>
    /// The ID of the dossier the document belongs to.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    /// <summary>
    /// Source file for the document.
    /// </summary>
    [Required]
    [JsonPropertyName("formFile")]
    public IFormFile FormFile { get; set; } = null!;
    
    /// <summary>
    /// The ID of the document's subset.
    /// </summary>
    [JsonPropertyName("subsetId")]
    public Guid? SubsetId { get; set; }
  
    /// <summary>
    /// The username of the external system that sends this request.
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_username")]
    public string EXTSYS_Username { get; init; }
    
    /// <summary>
    /// The ID of the external system's authentication identity provider tenant ID.
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_idPTenantId")]
    public Guid EXTSYS_IdPTenantId { get; init; }
    
    /// <summary>
    /// The ID of the external system's virtual tenant.
    /// </summary>
    [JsonPropertyName("EXTSYS_virtualTenantId")]
    public Guid? EXTSYS_VirtualTenantId { get; init; }
    
    /// <summary>
    /// The external system's user's groups.
    /// </summary>
    [Required]
    [JsonPropertyName("EXTSYS_groups")]
    public List<string> EXTSYS_Groups { get; set; }
    
    /// <summary>
    /// A JSON attributeDTO which required fields are specified by a dossier's dossier profile and value lists.
    /// </summary>
    [JsonPropertyName("metadataFields")]
    public string? MetadataFields { get; set; }
}
