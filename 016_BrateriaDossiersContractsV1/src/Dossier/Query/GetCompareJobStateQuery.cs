/*
 * A MediatR request answered with GetCompareJobStateDto, naming the dossier whose compare-job
 * state is wanted through the dossierId query key.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using MediatR;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetCompareJobStateQuery : IRequest<GetCompareJobStateDto>
{
    [Required] [FromQuery(Name = "dossierId")]
    public int DossierId { get; set; }
}
