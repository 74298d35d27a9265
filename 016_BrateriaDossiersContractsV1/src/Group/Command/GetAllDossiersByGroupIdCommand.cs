/*
 * MediatR command carrying a required group payload, answered with a sequence of dossier
 * descriptions; it has no JSON key attribute.
 */
using System.ComponentModel.DataAnnotations;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.Dossiers.Contracts.V1.Group.Command;

public class GetAllDossiersByGroupIdCommand : IRequest<IEnumerable<GetDossierResponseDto>>
{
    [Required]
    public GetAlDossiersByGroupIdRequestDto Group { get; set; }
}
