/*
 * Wraps the payload for assigning users to a dossier under the JSON key "dossier" as a MediatR
 * request whose handler returns an AssignUserToDossierResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public record AssignUsersToDossierCommand : IRequest<AssignUserToDossierResponseDto>
{
	[Required]
	[JsonPropertyName("dossier")]
	public AssignUsersToDossierRequestDto Dossier { get; set; }
}
