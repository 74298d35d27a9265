/*
 * MediatR request carrying the child-document creation payload as JSON "document"; sending it
 * through a mediator yields a CreateChildDocumentResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record CreateChildDocumentCommand : IRequest<CreateChildDocumentResponseDto>
{
    [Required]
    [JsonPropertyName("document")]
    public CreateChildDocumentRequestDto Document { get; set; } = null!;
}
