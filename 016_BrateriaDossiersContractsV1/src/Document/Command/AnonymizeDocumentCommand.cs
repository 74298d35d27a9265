/*
 * MediatR request that wraps the anonymization payload under the JSON key "document"; its handler
 * answers with an AnonymizeDocumentResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record AnonymizeDocumentCommand : IRequest<AnonymizeDocumentResponseDto>
{
    [Required]
    [JsonPropertyName("document")]
    public AnonymizeDocumentRequestDto Document { get; set; } = null!;
}
