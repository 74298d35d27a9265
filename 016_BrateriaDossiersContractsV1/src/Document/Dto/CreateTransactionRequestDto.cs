/*
 * Request to open a transaction for one document in a dossier. Both identifiers are nullable so
 * that [Required] fails when either is missing.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.Dossiers.Contracts.V1.Document.Dto;

public class CreateTransactionRequestDto
{
    [Required]
    [JsonPropertyName("dossierId")]
    public int? DossierId { get; set; }
    
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
}
