/*
 * Reply to a child-document creation, giving the new document's id and an optional message.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.DossierManager.Contracts.V1.Document.Dto;

public record CreateChildDocumentResponseDto
{
    [Required]
    [JsonPropertyName("id")]
    public Guid? Id { get; set; }

    [JsonPropertyName("message")]
    public string? Message { get; set; }
}
