/*
 * Defines a MediatR request that carries the document to create and returns a
 * CreateDocumentResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.DossierManager.Contracts.V1.Document.Dto;

namespace Brateria.DossierManager.Contracts.V1.Document.Command;

public record CreateDocumentCommand : IRequest<CreateDocumentResponseDto>
{
    /// <summary>
    /// The details of the document source.
    /// </summary>
    [Required]
    [JsonPropertyName("document")]
    public CreateDocumentRequestDto Document { get; set; } = null!;
}
