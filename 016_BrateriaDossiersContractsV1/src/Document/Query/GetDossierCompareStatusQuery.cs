/*
 * Query-string request for a dossier's compare status, sent through MediatR and answered with a
 * GetDossierCompareStatusDto.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Document.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Document.Query;

public record GetDossierCompareStatusQuery : IRequest<GetDossierCompareStatusDto>
{

    [Required]
    [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }

}
