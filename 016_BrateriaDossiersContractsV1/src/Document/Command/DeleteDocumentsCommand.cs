/*
 * Sealed MediatR request carrying the deletion payload under the plural JSON key "documents"; its
 * handler returns a DeleteDocumentsResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public sealed record DeleteDocumentsCommand : IRequest<DeleteDocumentsResponseDto>
{
    [Required]
    [JsonPropertyName("documents")]
    public DeleteDocumentsRequestDto Documents { get; set; } = null!;
}
