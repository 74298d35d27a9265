/*
 * MediatR request that wraps the inventory payload under the JSON key "inventory"; its handler
 * returns a CreateInventoryResponseDto, and validation rejects a null payload.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public record CreateInventoryCommand : IRequest<CreateInventoryResponseDto>
{
	[Required]
	[JsonPropertyName("inventory")]
	public CreateInventoryRequestDto Inventory { get; set; }
}
