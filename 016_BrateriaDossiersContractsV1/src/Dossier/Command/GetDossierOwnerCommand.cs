/*
 * MediatR request whose single input, the creator's user id, binds from the query-string key
 * createdByUserId rather than from a JSON body; its handler returns a GetDossierOwnerResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;
using Microsoft.AspNetCore.Mvc;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public record GetDossierOwnerCommand : IRequest<GetDossierOwnerResponseDto>
{
	[Required]
	[FromQuery(Name = "createdByUserId")]
	public int CreatedByUserId { get; set; }
}
