/*
 * MediatR query bound from an integer dossierId query-string parameter, answered with the logs and
 * job state.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.FunctionalLogging.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.FunctionalLogging.Query;

public record GetFunctionalLoggingQuery : IRequest<GetLogsResponseDto>
{
    [FromQuery(Name = "dossierId")]
    [Required]
    public int? DossierId { get; set; }
}
