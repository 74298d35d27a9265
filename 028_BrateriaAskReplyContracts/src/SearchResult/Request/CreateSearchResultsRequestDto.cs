/*
 * Body storing a batch of result items for one search query in one dossier.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.AskReply.Contracts.V1.SearchResult.Dto;

namespace Brateria.AskReply.Contracts.V1.SearchResult.Request;

public record CreateSearchResultsRequestDto
{
    [Required]
    [JsonPropertyName("searchQueryId")]
    public Guid SearchQueryId { get; set; }

    [Required]
    [JsonPropertyName("dossierId")]
    public int DossierId { get; set; }

    /// <summary>
    /// The only nullable field, so [Required] can reject an omitted list; an empty list still
    /// passes.
    /// </summary>
    [Required]
    [JsonPropertyName("searchResultItems")]
    public IEnumerable<SearchResultItemDto>? SearchResultItems { get; set; }
}
