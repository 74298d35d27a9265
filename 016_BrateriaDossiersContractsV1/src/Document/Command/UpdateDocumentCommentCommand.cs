/*
 * A MediatR request with no result; its required UpdateDocumentCommentRequestDto payload is bound
 * from the JSON property "document".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

    public record UpdateDocumentCommentCommand : IRequest
    {
        [Required]
        [JsonPropertyName("document")]
        public UpdateDocumentCommentRequestDto Document { get; set; } = default!;
    }
