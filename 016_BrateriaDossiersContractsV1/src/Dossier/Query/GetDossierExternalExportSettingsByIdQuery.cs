/*
 * A MediatR request for a dossier's external export settings, read from the dossierId query key
 * and answered with GetDossierProcessSettingsResponseDto.
 */
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using MediatR;
using System.ComponentModel.DataAnnotations;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Query;

public record GetDossierExternalExportSettingsByIdQuery : IRequest<GetDossierProcessSettingsResponseDto>
{
    [Required] [FromQuery(Name = "dossierId")]
    public int? DossierId { get; set; }
}
