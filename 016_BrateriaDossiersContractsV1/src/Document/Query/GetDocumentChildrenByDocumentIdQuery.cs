using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

/// <summary>
/// Represents a query to retrieve child documents based on a specific document identifier.
/// </summary>
public record GetDocumentChildrenByDocumentIdQuery : IRequest<IEnumerable<GetDocumentChildrenByIdResponseDto>>
{
    /// <summary>
    /// Gets or sets the unique identifier of the document to be retrieved.
    /// </summary>
    [Required]
    [FromQuery(Name = "documentId")]
    public Guid DocumentId { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the dossier.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
}
