/*
 * A MediatR request answered with GetDossiersResult, carrying dossier-list filters and paging,
 * each bound from its named query-string key.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Dossier.Enums;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetAllDossiersQuery : IRequest<GetDossiersResult>
{
    /// <summary>
    /// All five values are nullable, so an omitted key leaves its property null.
    /// </summary>
    [FromQuery(Name = "searchTerm")] public string? SearchTerm { get; set; }
    [FromQuery(Name = "statusIds")] public List<Guid>? StatusIds { get; set; }
    [FromQuery(Name = "selectedDeadlines")] public List<DeadlineStatus>? SelectedDeadlines { get; set; }
    [FromQuery(Name = "pageNumber")] public int? PageNumber { get; set; }
    [FromQuery(Name = "pageSize")] public int? PageSize { get; set; }
}
