/*
 * Request to add a comment to one page of a document in a dossier. It has no JsonPropertyName
 * attributes, so its JSON names follow the serializer's naming policy.
 */
using System.ComponentModel.DataAnnotations;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CreatePageCommentRequestDto
{
    [Required]
    public Guid Id { get; set; }
    
    [Required]
    public Guid? DocumentId { get; set; }
    
    [Required]
    public int? DossierId { get; set; }
    
    /// <summary>
    /// The empty default still fails [Required], which rejects empty strings.
    /// </summary>
    [Required]
    public string CommentText { get; set; } = "";
    
    [Required]
    public DateTime? TimeStamp { get; set; }
    
    [Required]
    public int? PageNumber { get; set; }
    
    /// <summary>
    /// Creator is optional and may be null.
    /// </summary>
    public string? Creator { get; set; }
}
