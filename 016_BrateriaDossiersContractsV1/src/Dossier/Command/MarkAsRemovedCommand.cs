/*
 * MediatR request with no response value; it carries the mark-as-removed payload under the JSON
 * key "dossier", which validation requires to be non-null.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Dossier.Dto;

namespace Brateria.Dossiers.Contracts.V1.Dossier.Command;

public class MarkAsRemovedCommand : IRequest
{
	[Required]
	[JsonPropertyName("dossier")]
	public MarkAsRemovedRequestDto Dossier { get; set; }
}
