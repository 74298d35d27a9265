/*
 * Bundles the query-string paging values, search term and filters for a monitor listing of
 * documents into a MediatR request answered with a MonitorDocumentsResult. No property is marked
 * required, so any absent key binds to null.
 */
using System;
using System.Collections.Generic;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using Brateria.Dossiers.Contracts.V1.Document.Enums;
using MediatR;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetMonitorDocumentsQuery : IRequest<MonitorDocumentsResult>
{
    [FromQuery(Name = "page")]
    public int? Page { get; set; }

    [FromQuery(Name = "pageSize")]
    public int? PageSize { get; set; }

    [FromQuery(Name = "searchTerm")]
    public string? SearchTerm { get; set; }

    /// <summary>
    /// The states, processStates and errorStates keys all take DocumentState values, and each
    /// repeated key adds one entry to its list.
    /// </summary>
    [FromQuery(Name = "states")]
    public List<DocumentState>? States { get; set; }

    [FromQuery(Name = "processStates")]
    public List<DocumentState>? ProcessStates { get; set; }

    [FromQuery(Name = "errorStates")]
    public List<DocumentState>? ErrorStates { get; set; }

    /// <summary>
    /// Tenant filters bind as Guid lists from repeated keys.
    /// </summary>
    [FromQuery(Name = "virtualTenantIds")]
    public List<Guid>? VirtualTenantIds { get; set; }

    [FromQuery(Name = "idpTenantIds")]
    public List<Guid>? IdpTenantIds { get; set; }

}
