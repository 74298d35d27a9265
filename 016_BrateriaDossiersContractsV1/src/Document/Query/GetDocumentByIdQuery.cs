using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

/// <summary>
/// Represents a query to retrieve a document by its unique identifier.
/// </summary>
public record GetDocumentByIdQuery : IRequest<GetDocumentResponseDto>
{
    /// <summary>
    /// Gets or sets the identifier of the document to be retrieved.
    /// </summary>
    [Required]
    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }
}
