/*
 * MediatR request holding a DeletePageCommentRequestDto under the JSON key "pageComment"; handling
 * it produces a DeletePageCommentResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record DeletePageCommentCommand : IRequest<DeletePageCommentResponseDto>
{
    [Required]
    [JsonPropertyName("pageComment")]
    public DeletePageCommentRequestDto PageComment { get; set; } = null!;
}
