/*
 * Collects throughput detail filters and paging values from the query string. MVC binds each
 * property under the exact name given in its FromQuery attribute.
 */
using Microsoft.AspNetCore.Mvc;
using Brateria.Common.Crosscutting.Pagination;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;

namespace Brateria.DossierManager.Portal.Core.Dossiers.Dto;

public sealed record GetDossierThroughputDetailsQuery
{
    [FromQuery(Name = "searchTerm")]
    public string? SearchTerm { get; init; }
    
    /// <summary>
    /// List parameters bind from repeated keys, so statusIds=a&amp;statusIds=b yields two entries.
    /// </summary>
    [FromQuery(Name = "statusIds")]
    public List<Guid>? StatusIds { get; init; }
    
    [FromQuery(Name = "selectedDeadlines")]
    public List<DeadlineStatus>? SelectedDeadlines { get; init; }
    
    [FromQuery(Name = "startDate")]
    public DateOnly? StartDate { get; init; }
    
    [FromQuery(Name = "endDate")]
    public DateOnly? EndDate { get; init; }
    
    [FromQuery(Name = "metricsAvailableFrom")]
    public DateOnly? MetricsAvailableFrom { get; init; }
    
    /// <summary>
    /// When the key is missing this stays false, so it is only true if the caller sends it.
    /// </summary>
    [FromQuery(Name = "includeRemovedDossiers")]
    public bool IncludeRemovedDossiers { get; init; }
    
    /// <summary>
    /// Both paging values stay null when omitted, and no default is chosen here.
    /// </summary>
    [FromQuery(Name = "pageNumber")]
    public int? PageNumber { get; init; }
    
    [FromQuery(Name = "pageSize")]
    public int? PageSize { get; init; }
}
