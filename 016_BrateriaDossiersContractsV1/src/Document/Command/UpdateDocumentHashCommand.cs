/*
 * A MediatR request whose required UpdateDocumentHashRequestDto, bound from the JSON property
 * "document", is answered with an UpdateDocumentHashResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record UpdateDocumentHashCommand : IRequest<UpdateDocumentHashResponseDto>
{
    [Required]
    [JsonPropertyName("document")]
    public UpdateDocumentHashRequestDto Document { get; set; } = default!;
}
