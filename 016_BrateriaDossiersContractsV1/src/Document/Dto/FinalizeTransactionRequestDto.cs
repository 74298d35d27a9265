/*
 * Request naming a transaction and a document by camelCase JSON keys; both identifiers must be
 * present to validate.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public record FinalizeTransactionRequestDto
{
    [Required]
    [JsonPropertyName("transactionId")]
    public Guid? TransactionId { get; set; }
    
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
}
