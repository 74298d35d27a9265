/*
 * A MediatR request with no response value, carrying one UpdateDocumentTagsRequestDto under the
 * JSON key document.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record UpdateDocumentTagsCommand : IRequest
{
    [Required]
    [JsonPropertyName("document")]
    public required UpdateDocumentTagsRequestDto Document { get; set; }
}
