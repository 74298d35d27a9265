/*
 * A MediatR request for a dossier's process settings by the dossierId query key, answered with
 * GetDossierProcessSettingsResponseDto.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using MediatR;
using Microsoft.AspNetCore.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetDossierProcessSettingsByIdQuery : IRequest<GetDossierProcessSettingsResponseDto>
{
    [Required] [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }
}
