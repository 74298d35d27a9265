/*
 * MediatR command whose single required payload, read from the JSON key dossier, is answered with
 * AssignGroupsToDossierResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Group.Dto;

namespace Brateria.Dossiers.Contracts.V1.Group.Command;

public class AssignGroupsToDossierCommand : IRequest<AssignGroupsToDossierResponseDto>
{
    [JsonPropertyName("dossier")]
    [Required]
    public AssignGroupsToDossierRequestDto Dossier { get; set; }
}
