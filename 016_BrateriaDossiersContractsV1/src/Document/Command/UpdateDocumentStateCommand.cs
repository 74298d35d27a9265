/*
 * A MediatR request with no result; its required UpdateDocumentStateRequestDto payload is bound
 * from the JSON property "document".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

    public record UpdateDocumentStateCommand : IRequest
    {
        [Required]
        [JsonPropertyName("document")]
        public UpdateDocumentStateRequestDto Document { get; set; } = default!;
    }
