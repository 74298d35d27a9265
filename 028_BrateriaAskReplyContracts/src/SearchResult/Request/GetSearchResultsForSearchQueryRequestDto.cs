/*
 * Binds searchQueryId from the query string; an omitted value reads as Guid.Empty.
 */
using Microsoft.AspNetCore.Mvc;

namespace Brateria.AskReply.Contracts.V1.SearchResult.Request;

public record GetSearchResultsForSearchQueryRequestDto
{
    [FromQuery(Name = "searchQueryId")]
    public Guid SearchQueryId { get; set; }
}
