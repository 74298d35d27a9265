/*
 * Request to delete one or more documents from a single dossier, with flags that narrow or mark
 * the deletion.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public sealed record DeleteDocumentRequestDto 
{
    /// <summary>
    /// OnlyRemoved starts true on every instance and has no JsonPropertyName, so it keeps the
    /// serializer's default naming.
    /// </summary>
    public DeleteDocumentRequestDto() => this.OnlyRemoved = true;
    
    /// <summary>
    /// The JSON key is singular, documentId, even though it holds a list.
    /// </summary>
    [Required]
    [JsonPropertyName("documentId")] 
    public List<Guid> DocumentIds { get; set; } = null!;

    /// <summary>
    /// A plain int binds an omitted value as 0, which [Required] does not reject.
    /// </summary>
    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }
    
    [JsonPropertyName("onlyChildren")]
    public bool? OnlyChildren { get; set; }

    [JsonPropertyName("fromSystem")]
    public bool FromSystem { get; set; }
    
    public bool OnlyRemoved { get; set; }
}
