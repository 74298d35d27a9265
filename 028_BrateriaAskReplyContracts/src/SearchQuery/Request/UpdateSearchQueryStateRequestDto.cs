/*
 * Body setting one search query's state. Both fields are value types, so [Required] never rejects
 * them: omitted, they bind as Guid.Empty and 0, and 0 is no SearchQueryState member.
 */
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;
using Brateria.AskReply.Contracts.V1.SearchQuery.Enums;

namespace Brateria.AskReply.Contracts.V1.SearchQuery.Request;

public record UpdateSearchQueryStateRequestDto
{
    [Required]
    [JsonPropertyName("searchQueryId")]
    public Guid SearchQueryId { get; set; }

    [Required]
    [JsonPropertyName("state")]
    public SearchQueryState State { get; set; }
}
