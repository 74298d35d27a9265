/*
 * Carries the filters, sorting and paging for listing a dossier's documents. ASP.NET Core binds
 * each property from the query parameter named in its attribute, and every property is nullable,
 * so an omitted parameter stays null.
 */
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Document.Enums;

namespace Brateria.DossierManager.Portal.Core.Documents.Dto;

public sealed record GetDocumentsByDossierIdPortalQuery
{
    /// <summary>
    /// The explicit names fix the query-string keys, so renaming a property does not change them.
    /// </summary>
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; init; }

    [FromQuery(Name = "subsetId")]
    public Guid? SubsetId { get; init; }

    [FromQuery(Name = "orderByFieldName")]
    public string? OrderByFieldName { get; init; }

    [FromQuery(Name = "orderAscending")]
    public bool? OrderAscending { get; init; }

    [FromQuery(Name = "searchTerm")]
    public string? SearchTerm { get; init; }

    /// <summary>
    /// List parameters bind from a repeated key, so states=X&amp;states=Y gives a two-item list.
    /// </summary>
    [FromQuery(Name = "states")]
    public List<DocumentState>? States { get; init; }

    [FromQuery(Name = "tags")]
    public List<string>? Tags { get; init; }

    [FromQuery(Name = "subsets")]
    public List<Guid>? Subsets { get; init; }

    [FromQuery(Name = "parentDocumentId")]
    public Guid? ParentDocumentId { get; init; }

    [FromQuery(Name = "isRemoved")]
    public bool? IsRemoved { get; init; }

    [FromQuery(Name = "page")]
    public int? Page { get; init; }

    [FromQuery(Name = "pageSize")]
    public int? PageSize { get; init; }

    [FromQuery(Name = "onlyWithPageComments")]
    public bool? OnlyWithPageComments { get; init; }
}
