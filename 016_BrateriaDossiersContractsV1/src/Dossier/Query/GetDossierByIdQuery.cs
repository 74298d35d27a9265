/*
 * A MediatR request for a single dossier by its id, answered with GetDossierResponseDto and bound
 * from the dossierId query key.
 */
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using MediatR;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetDossierByIdQuery : IRequest<GetDossierResponseDto>
{
    [Required] [FromQuery(Name = "dossierId")] public int? DossierId { get; set; }
}
