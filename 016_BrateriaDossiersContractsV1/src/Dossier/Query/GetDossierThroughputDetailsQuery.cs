/*
 * MediatR query, bound from the query string, answered with one page of
 * GetDossierThroughputDetailsResult. Every filter and paging value is nullable except
 * IncludeRemovedDossiers, which reads false when absent.
 */
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetDossierThroughputDetailsQuery : IRequest<GetDossierThroughputDetailsResult>
{
    [FromQuery(Name = "searchTerm")] public string? SearchTerm { get; set; }
    [FromQuery(Name = "statusIds")] public List<Guid>? StatusIds { get; set; }
    [FromQuery(Name = "selectedDeadlines")] public List<DeadlineStatus>? SelectedDeadlines { get; set; }
    /// <summary>
    /// These are dates without a time of day, bound from the startDate and endDate keys.
    /// </summary>
    [FromQuery(Name = "startDate")] public DateOnly? StartDate { get; set; }
    [FromQuery(Name = "endDate")] public DateOnly? EndDate { get; set; }
    [FromQuery(Name = "includeRemovedDossiers")] public bool IncludeRemovedDossiers { get; set; }
    [FromQuery(Name = "pageNumber")] public int? PageNumber { get; set; }
    [FromQuery(Name = "pageSize")] public int? PageSize { get; set; }
}
