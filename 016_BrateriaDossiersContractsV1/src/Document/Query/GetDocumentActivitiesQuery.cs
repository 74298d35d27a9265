using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

/// <summary>
/// Represents a query to retrieve activities related to specific documents, filtered
/// by a date range and sorted in a specified order.
/// </summary>
public record GetDocumentActivitiesQuery : IRequest<GetDocumentActivitiesResponseDto>
{
    /// <summary>
    /// Gets or sets the identifier of the dossier.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }

    /// <summary>
    /// Gets or sets the unique identifier of the document.
    /// </summary>
    [Required]
    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }

    /// <summary>
    /// Gets or sets the start timestamp for the search.
    /// </summary>
    [FromQuery(Name = "fromTimeStamp")]
    public string? FromTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the end timestamp used for filtering documents.
    /// </summary>
    [FromQuery(Name = "untilTimeStamp")]
    public string? UntilTimestamp { get; set; }

    /// <summary>
    /// Gets or sets the sorting order for the documents.
    /// </summary>
    [FromQuery(Name = "sortOrder")]
    public string? SortOrder { get; set; }
}
