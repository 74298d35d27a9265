/*
 * MediatR request whose single JSON property "document" holds the transaction payload; its handler
 * returns a CreateTransactionResponseDto.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record CreateTransactionCommand : IRequest<CreateTransactionResponseDto>
{
    [Required]
    [JsonPropertyName("document")]
    public CreateTransactionRequestDto Document { get; set; } = null!;
}
