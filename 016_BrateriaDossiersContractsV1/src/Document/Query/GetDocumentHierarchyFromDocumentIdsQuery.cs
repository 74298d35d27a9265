using Brateria.Dossiers.Contracts.V1.Document.Enums;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

/// <summary>
/// Represents a query to retrieve a document hierarchy based on specific document IDs and criteria.
/// </summary>
public record GetDocumentHierarchyFromDocumentIdsQuery : IRequest<IEnumerable<GetDocumentResponseDto>>
{
    /// <summary>
    /// Gets or sets the document IDs.
    /// </summary>
    [FromQuery(Name = "documentIds")] public List<Guid> DocumentIds { get; set; } = [];

    /// <summary>
    /// Gets or sets a value indicating whether to retrieve all documents.
    /// </summary>
    [Required]
    [FromQuery(Name = "allDocuments")]
    public bool AllDocuments { get; set; }

    /// <summary>
    /// Gets or sets the identifier of the dossier.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }
    
    /// <summary>
    /// Gets or sets the subset identifier.
    /// </summary>
    [FromQuery(Name = "subsetId")]
    public Guid? SubsetId { get; set; }

    /// <summary>
    /// Gets or sets the search term used for filtering documents.
    /// </summary>
    [FromQuery(Name = "searchTerm")]
    public string? SearchTerm { get; set; }

    /// <summary>
    /// Gets or sets the document states.
    /// </summary>
    [FromQuery(Name = "states")]
    public List<DocumentState>? States { get; set; }
    
    /// <summary>
    /// Gets or sets the list of tags associated with the document.
    /// </summary>
    [FromQuery(Name = "tags")]
    public List<string>? Tags { get; init; }
    
    /// <summary>
    /// Gets or sets the list of subset Ids associated with the document.
    /// </summary>
    [FromQuery(Name = "subsets")]
    public List<Guid>? Subsets { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the item is removed.
    /// </summary>
    [FromQuery(Name = "isRemoved")]
    public bool? IsRemoved { get; init; }
    
    /// <summary>
    /// Gets or sets the name of the field by which the documents should be ordered.
    /// </summary>
    [FromQuery(Name = "orderByFieldName")]
    public string? OrderByFieldName { get; init; }

    /// <summary>
    /// Gets or sets a value indicating whether the sorting should be in ascending order.
    /// </summary>
    [FromQuery(Name = "sortAscending")]
    public bool? SortAscending { get; init; }
    
    /// <summary>
    /// Gets or sets a value indicating whether only documents with page comments are requested.
    /// </summary>
    [FromQuery(Name = "onlyWithPageComments")]
    public bool OnlyWithPageComments { get; init; }
}
