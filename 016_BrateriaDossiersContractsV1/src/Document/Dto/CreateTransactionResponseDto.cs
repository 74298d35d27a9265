/*
 * Response returning the identifier of a newly created transaction, serialized as transactionId.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record CreateTransactionResponseDto
{
    [Required]
    [JsonPropertyName("transactionId")]
    public Guid TransactionId { get; set; }
}
