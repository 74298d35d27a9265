/*
 * MediatR request that wraps the create-dossier payload under the JSON key "dossier"; its handler
 * returns a CreateDossierResponseDto, and validation rejects a null payload.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public record CreateDossierCommand : IRequest<CreateDossierResponseDto>
{
	[Required]
	[JsonPropertyName("dossier")]
	public CreateDossierRequestDto Dossier { get; set; }
}
