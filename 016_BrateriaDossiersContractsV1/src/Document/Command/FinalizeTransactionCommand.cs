/*
 * MediatR request with no response value: it carries the transaction payload under the JSON key
 * "transaction", and its handler only completes.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using MediatR;
using Brateria.Dossiers.Contracts.V1.Document.Dto;

namespace Brateria.Dossiers.Contracts.V1.Document.Command;

public record FinalizeTransactionCommand : IRequest
{
    [Required]
    [JsonPropertyName("transaction")]
    public FinalizeTransactionRequestDto Transaction { get; set; } = null!;
}
