/*
 * Binds pageSize from the query string; an omitted value reads as 0.
 */
using Microsoft.AspNetCore.Mvc;

namespace Brateria.AskReply.Contracts.V1.SearchQuery.Request;

public record GetSearchQueriesRequestDto
{
    [FromQuery(Name = "pageSize")]
    public int PageSize { get; set; }
}
