/*
 * A MediatR request, answered with a bool, that moves a batch of documents inside one dossier.
 * Each DocumentMoveDetail names a document, an optional new parent and a new order index. An
 * optional dictionary can carry precomputed hierarchy strings keyed by document ID.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record MoveDocumentsCommand : IRequest<bool>
{
    [Required]
    public List<DocumentMoveDetail> Documents { get; set; } = new();
    
    [Required]
    public int DossierId { get; set; }
    
    /// <summary>
    /// Optional dictionary containing pre-calculated hierarchy strings, keyed by document ID.
    /// </summary>
    public Dictionary<Guid, string> UpdatedHierarchyStrings { get; set; } = new();
}

public class DocumentMoveDetail
{
    [Required]
    public Guid DocumentId { get; set; }
    
    /// <summary>
    /// This is nullable and has no [Required] attribute, so a move may leave it unset.
    /// </summary>
    public Guid? NewParentDocumentId { get; set; }
    
    [Required]
    public int NewOrderIndex { get; set; }
}
