using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

/// <summary>
/// Represents a query to retrieve document MLT results based on specific document and dossier identifiers.
/// </summary>
public class GetDocumentMLTResultsQuery : IRequest<IEnumerable<GetDocumentResponseDto>>
{
    /// <summary>
    /// Gets or sets the document identifier.
    /// </summary>
    [Required]
    [FromQuery(Name = "documentId")]
    public Guid DocumentId { get; set; }
    
    /// <summary>
    /// Gets or sets the dossier identifier.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
}
