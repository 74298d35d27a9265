using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace Brateria.AskReply.Contracts.V1.SearchResult.Dto;

/// <summary>
/// One document found for a search query.
/// </summary>
public record SearchResultItemDto
{
    [Required]
    [JsonPropertyName("dossierDocumentId")]
    public Guid DossierDocumentId { get; set; }

    [Required]
    [JsonPropertyName("elasticDocumentId")]
    public Guid ElasticDocumentId { get; set; }
}
