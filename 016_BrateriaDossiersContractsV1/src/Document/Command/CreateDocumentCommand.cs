/*
 * Wraps a CreateDocumentRequestDto as a MediatR request, serialized under "document"; its handler
 * returns a CreateDocumentResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record CreateDocumentCommand : IRequest<CreateDocumentResponseDto>
{
    [Required]
    [JsonPropertyName("document")]
    public CreateDocumentRequestDto Document { get; set; } = null!;
}
