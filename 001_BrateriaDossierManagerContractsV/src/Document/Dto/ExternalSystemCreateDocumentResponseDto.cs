using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

/// <summary>
/// DocumentId is nullable and marked [Required], so validation can flag a reply that lacks it.
/// Message is optional status text and may be null.
/// </summary>
public record ExternalSystemCreateDocumentResponseDto
{
    /// <summary>
    /// The ID of the document being created.
    /// </summary>
    [Required]
    [JsonPropertyName("documentId")]
    public Guid? DocumentId { get; set; }
    
    /// <summary>
    /// Simple message describing request status. Currently ES endpoint does an `await` insteaf of a fire & forget so if request has been sent without any errors then it returns a generic success message, else it returns a failure message.
    /// </summary>
    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
