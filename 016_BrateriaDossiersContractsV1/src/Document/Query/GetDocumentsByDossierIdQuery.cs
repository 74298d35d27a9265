/*
 * Carries the query-string parameters for listing a dossier's documents as a MediatR request whose
 * handler answers with a GetDocumentsResult. Model binding fills each property from its named
 * query key. Only DossierId is marked required; every filter, sort and paging value is nullable,
 * so an absent key stays null.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetDocumentsByDossierIdQuery : IRequest<GetDocumentsResult>
{

    /// <summary>
    /// A nullable int lets [Required] reject a request with no dossierId, where a plain int would
    /// bind to 0 and pass.
    /// </summary>
    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }

    [FromQuery(Name = "subsetId")]
    public Guid? SubsetId { get; set; }

    [FromQuery(Name = "orderByFieldName")]
    public string? OrderByFieldName { get; set; }

    [FromQuery(Name = "orderAscending")]
    public bool? OrderAscending { get; set; }

    [FromQuery(Name = "searchTerm")]
    public string? SearchTerm { get; set; }

    /// <summary>
    /// A repeated key, as in states=…&amp;states=…, binds each occurrence into this list.
    /// </summary>
    [FromQuery(Name = "states")]
    public List<DocumentState>? States { get; set; }
    

    /// <summary>
    /// From here on the properties are init-only, so code can set them only in an object
    /// initializer or a with-expression.
    /// </summary>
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
