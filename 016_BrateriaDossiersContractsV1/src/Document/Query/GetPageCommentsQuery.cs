/*
 * Binds the optional query-string parameters for paging comments; every property is nullable, so a
 * parameter left out of the URL arrives as null.
 */
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

/// <summary>
/// Without a DocumentId the comments of the whole dossier are paged.
/// </summary>
public record GetPageCommentsQuery : IRequest<GetPageCommentsResult>
{
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }

    [FromQuery(Name = "documentId")]
    public Guid? DocumentId { get; set; }

    /// <summary>
    /// A free-form field name; this record places no attribute on it that limits it to known
    /// fields.
    /// </summary>
    [FromQuery(Name = "sortByField")]
    public string? SortByField { get; set; }

    [FromQuery(Name = "pageNumber")]
    public int? PageNumber { get; set; }

    [FromQuery(Name = "pageSize")]
    public int? PageSize { get; set; }
}
