/*
 * A MediatR request with no result; its required UpdateDocumentLockRequestDto payload is read from
 * the JSON property "document".
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record UpdateDocumentLockCommand : IRequest
{
    [Required]
    [JsonPropertyName("document")]
    public UpdateDocumentLockRequestDto Document { get; set; } = default!;
}
