/*
 * Carries a document's text content with its identifiers and dossier number for validation.
 */
using System.ComponentModel.DataAnnotations;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class ElasticDocumentDto
{
    /// <summary>
    /// Nullable, so an absent value stays null and fails Required.
    /// </summary>
    [Required]
    public Guid? Id { get; set; }
    
    [Required]
    public Guid? DocumentId { get; set; }
    
    [Required]
    public string Content { get; set; }
    
    [Required]
    public int? DossierId { get; set; }
}
