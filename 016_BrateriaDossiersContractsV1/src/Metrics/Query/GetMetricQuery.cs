/*
 * Binds query-string parameters for metrics of one dossier into a MediatR request whose handler
 * returns a sequence of GetMetricResponseDto items.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;

namespace Brateria.Dossiers.Contracts.V1.Metrics.Query;

public class GetMetricQuery : IRequest<IEnumerable<GetMetricResponseDto>>
{
    [Required]
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }

    /// <summary>
    /// This is the only date parameter without [Required]. It is nullable, so it stays null when
    /// the query string omits endDate.
    /// </summary>
    [FromQuery(Name = "endDate")]
    public string? EndDate { get; set; }

    [Required]
    [FromQuery(Name = "isMonthly")]
    public bool IsMonthly { get; set; }

    [Required]
    [FromQuery(Name = "isWeekly")]
    public bool IsWeekly { get; set; }

    [Required]
    [FromQuery(Name = "startDate")]
    public string StartDate { get; set; } = string.Empty;
}
