/*
 * Binds the dossierId query-string value into a MediatR request whose handler returns a single
 * GetMetricResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Metrics.Dto;

namespace Brateria.Dossiers.Contracts.V1.Metrics.Query;

public class GetCurrentMetricQuery : IRequest<GetMetricResponseDto>
{
    [Required]
    [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
}
