/*
 * A MediatR request with no result; its required UpdateDocumentFileNameRequestDto payload is bound
 * from the JSON property "document".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

    public record UpdateDocumentFileNameCommand : IRequest
    {
        [Required]
        [JsonPropertyName("document")]
        public UpdateDocumentFileNameRequestDto Document { get; set; } = default!;
    }
